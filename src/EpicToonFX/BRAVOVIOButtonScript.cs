/*
 * Shows the trail-effect name of the currently selected projectile in a menu title text, and tests
 * whether the mouse is over either of two screen rectangles. Update only copies the cached name,
 * so getProjectileNames must be called again after the projectile index changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


namespace EpicToonFX
{
    public class BRAVOVIOButtonScript : MonoBehaviour
    {
        public GameObject MenuTitle;
        Text currentEffectText;
        string projectileParticleName;
        BRAVOVIOFireProjectile FireProj;
        BRAVOVIOProjectileScript currentProj;

        public float rectX;
        public float rectY;
        public float rectWidth;
        public float rectHeight;

        public float buttonX;



        public bool overButton()
        {
            // Mouse y is flipped with Screen.height because Input measures from the bottom-left;
            // the second rectangle is the first shifted right by buttonX.
            return new Rect(rectX, rectY, rectWidth, rectHeight).Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)) || new Rect(rectX + buttonX, rectY, rectWidth, rectHeight).Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
        }
        void Start()
        {
            FireProj = GameObject.Find("BRAVOVIOFireProjectile").GetComponent<BRAVOVIOFireProjectile>();
            // Must run before the text is set, since it fills projectileParticleName.
            getProjectileNames();
            currentEffectText = MenuTitle.transform.Find("Text").GetComponent<Text>();
            currentEffectText.text = projectileParticleName;
        }
        void Update()
        {
            currentEffectText.text = projectileParticleName;
        }

        public void getProjectileNames()
        {
            currentProj = FireProj.projectiles[FireProj.CurrentIndex].GetComponent<BRAVOVIOProjectileScript>();
            projectileParticleName = currentProj.TrailEffect.name;
        }
    }
}
