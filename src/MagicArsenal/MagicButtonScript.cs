/*
 * Shows the trail-effect name of the projectile selected in MagicFireProjectile on a HUD text
 * label, and tests whether the mouse is over either of two hit rectangles. Start caches the name,
 * then binds the label. Update copies the cached name each frame, and the name only changes when
 * getProjectileNames runs again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MagicArsenal
{
	public class MagicButtonScript : MonoBehaviour
	{
		public GameObject HudRoot;

		private Text buttonText;
		private string projectileName;

		private MagicFireProjectile fireProjectile;

		private MagicProjectileScript currentPS;

		public float HitX;
		public float HitY;

		public float HitWidth;
		public float HitHeight;

		public float HitOffsetX;


		private void Start()
		{
			fireProjectile = GameObject.Find("MagicFireProjectile").GetComponent<MagicFireProjectile>();
			// Needs fireProjectile assigned first.
			getProjectileNames();
			buttonText = HudRoot.transform.Find("Text").GetComponent<Text>();
			buttonText.text = projectileName;
		}

		private void Update()
		{
			buttonText.text = projectileName;
		}

		public void getProjectileNames()
		{
			currentPS = fireProjectile.projectilePrefabs[fireProjectile.currentIndex].GetComponent<MagicProjectileScript>();
			// The label shows the trail effect's object name, not the prefab's name.
			projectileName = currentPS.trailEffect.name;
		}

		public void CacheProjectileNameAlpha()
		{
			getProjectileNames();
		}

		public void ShowProjectileNameByIndex()
		{
			getProjectileNames();
		}

		public bool overButton()
		{
			Rect buttonRect = new Rect(HitX, HitY, HitWidth, HitHeight);
			// This is a second rectangle of the same size, shifted right by HitOffsetX.
			Rect buttonRect2 = new Rect(HitX + HitOffsetX, HitY, HitWidth, HitHeight);
			// Mouse y counts up from the bottom, so Screen.height minus y gives a top-down
			// coordinate; for a 600-pixel screen, y 100 becomes 500.
			if (buttonRect.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)) || buttonRect2.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
			{
				return true;
			}
			return false;
		}

		public bool IsPointerOverRepeatArea()
		{
			return overButton();
		}
	}
}
