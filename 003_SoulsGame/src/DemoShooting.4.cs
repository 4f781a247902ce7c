using UnityEngine;

public partial class DemoShooting : MonoBehaviour 
{
	/// <summary>
	/// Private and unserialized, so every run starts from 0.1.
	/// </summary>
	private float SliderValue = 0.1f;
}
