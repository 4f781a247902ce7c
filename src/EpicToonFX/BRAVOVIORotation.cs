namespace EpicToonFX
{
	using UnityEngine;

	public class BRAVOVIORotation : MonoBehaviour
	{
		public enum RotationSpace
		{
			Local,
			World
		}

		public BRAVOVIORotation.RotationSpace Space;

		public Vector3 RotationSpeed = Vector3.zero;

		private void Start()
		{
		}

		private void Update()
		{
			if (this.Space == BRAVOVIORotation.RotationSpace.Local)
			{
				base.transform.Rotate(this.RotationSpeed * Time.deltaTime);
				return;
			}
			if (this.Space == BRAVOVIORotation.RotationSpace.World)
			{
				base.transform.Rotate(this.RotationSpeed * Time.deltaTime, UnityEngine.Space.World);
			}
		}
	}
}
