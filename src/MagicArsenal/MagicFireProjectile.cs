using UnityEngine;

namespace MagicArsenal
{
	/// <summary>
	/// The demo's launcher, on the object named "MagicFireProjectile" that MagicButtonScript
	/// finds: a left click (off the HUD buttons) fires the current projectile prefab from
	/// spawnPosition toward the point under the mouse; the arrow keys or A/D step through
	/// projectilePrefabs and tell the HUD to show the new name.
	/// </summary>
	public class MagicFireProjectile : MonoBehaviour
	{
		public GameObject[] projectilePrefabs;
		public Transform spawnPosition;
		public int currentIndex = 0;
		public float speed = 50f;
		public MagicButtonScript hudButtons;

		void Update()
		{
			if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D))
				nextEffect();
			if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A))
				previousEffect();
			if (Input.GetMouseButtonDown(0) && (hudButtons == null || !hudButtons.overButton()))
				Fire();
		}

		/// <summary>
		/// Spawns the current projectile facing the point under the mouse (100 units along the
		/// mouse ray when it hits nothing) and sets its Rigidbody moving that way at speed.
		/// </summary>
		public GameObject Fire()
		{
			Vector3 origin = spawnPosition ? spawnPosition.position : transform.position;
			Vector3 target = origin + transform.forward * 100f;
			if (Camera.main)
			{
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit;
				target = Physics.Raycast(ray, out hit, 100f) ? hit.point : ray.GetPoint(100f);
			}
			GameObject projectile = Instantiate(projectilePrefabs[currentIndex], origin, Quaternion.identity);
			projectile.transform.LookAt(target);
			Rigidbody body = projectile.GetComponent<Rigidbody>();
			if (body)
				body.velocity = projectile.transform.forward * speed;
			return projectile;
		}

		public void nextEffect()
		{
			currentIndex = currentIndex < projectilePrefabs.Length - 1 ? currentIndex + 1 : 0;
			if (hudButtons)
				hudButtons.getProjectileNames();
		}

		public void previousEffect()
		{
			currentIndex = currentIndex > 0 ? currentIndex - 1 : projectilePrefabs.Length - 1;
			if (hudButtons)
				hudButtons.getProjectileNames();
		}
	}
}
