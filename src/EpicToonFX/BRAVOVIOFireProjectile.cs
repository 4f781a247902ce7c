using UnityEngine;

namespace EpicToonFX
{
    /// <summary>
    /// The demo's launcher, on the object named "BRAVOVIOFireProjectile" that BRAVOVIOButtonScript
    /// finds: a left click (off the HUD buttons) fires the current projectile prefab from
    /// spawnPosition toward the point under the mouse; the arrow keys or A/D step through
    /// projectiles and tell the HUD to show the new name.
    /// </summary>
    public class BRAVOVIOFireProjectile : MonoBehaviour
    {
        public GameObject[] projectiles;
        public Transform spawnPosition;
        public int CurrentIndex = 0;
        public float speed = 50f;
        public BRAVOVIOButtonScript selectedProjectileButton;

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D))
                nextEffect();
            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A))
                previousEffect();
            if (Input.GetMouseButtonDown(0) && (selectedProjectileButton == null || !selectedProjectileButton.overButton()))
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
            GameObject projectile = Instantiate(projectiles[CurrentIndex], origin, Quaternion.identity);
            projectile.transform.LookAt(target);
            Rigidbody body = projectile.GetComponent<Rigidbody>();
            if (body)
                body.velocity = projectile.transform.forward * speed;
            return projectile;
        }

        public void nextEffect()
        {
            CurrentIndex = CurrentIndex < projectiles.Length - 1 ? CurrentIndex + 1 : 0;
            if (selectedProjectileButton)
                selectedProjectileButton.getProjectileNames();
        }

        public void previousEffect()
        {
            CurrentIndex = CurrentIndex > 0 ? CurrentIndex - 1 : projectiles.Length - 1;
            if (selectedProjectileButton)
                selectedProjectileButton.getProjectileNames();
        }
    }
}
