/*
 * Shows one particle effect at a time, taken from the children of this GameObject, and lets
 * keyboard, mouse and UI buttons replay, cycle and toggle scene options. Awake saves the main
 * camera pose, builds the effect list and activates the first effect. NextEffect and
 * PreviousEffect move a wrapping index, and PlayAtIndex hides the previous effect before showing
 * the new one and refreshing the labels. Each Toggle method flips a flag or a global setting and
 * dims its button when the option is off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CartoonFX;

namespace CartoonFX
{
    public class CFXR_Demo : MonoBehaviour
    {
        public Image SlowMoImage;
        public Text SlowMoText;
        public Image CameraImage;
        public Text CameraText;
        public Image GroundImage;
        public Text GroundText;
        public Image ShakeImage;
        public Text ShakeText;
        public Image EffectsLightsImage;
        public Text EffectsLightsText;
        public Image BloomImage;
        public Text BloomText;
        [Space]
        public Text EffectNameLabel;
        public Text EffectCounterLabel;
        [Space]
        public GameObject Ground;
        public Collider SceneCollider;
        public Transform OrbitPivot;
        public MonoBehaviour BloomEffect;
        private bool slowMotion;
        private bool rotateCamera;
        [System.NonSerialized]
        public GameObject CurrentEffect;
        private GameObject[] effectsList;
        private int index;
        private Vector3 camInitialPosition;
        private Quaternion camInitialRotation;
        public float OrbitSpeed = 10f;
        private bool showGround = true;

        void Awake()
        {
            // The pose is saved before any input can move the camera, so ResetCam can restore it.
            camInitialPosition = Camera.main.transform.position;
            camInitialRotation = Camera.main.transform.rotation;
            var list = new List<GameObject>();
            // Hierarchy order sets the cycling order. PlayAtIndex then reads effectsList[0], so at
            // least one child is needed.
            for (int i = 0; i < transform.childCount; i++)
                list.Add(transform.GetChild(i).gameObject);
            effectsList = list.ToArray();
            PlayAtIndex();
            UpdateLabels();
        }

        void Update()
        {
            if (rotateCamera)
                OrbitPivot.RotateAround(Vector3.zero, Vector3.up, OrbitSpeed * Time.deltaTime);
            if (Input.GetKeyDown(KeyCode.Space) && CurrentEffect != null)
            {
                var ps = CurrentEffect.GetComponent<ParticleSystem>();
                // Space cycles through three actions. It stops an emitting effect along with its
                // children, activates an inactive one, or else replays it and resets every
                // CFXR_Effect under it. The root must carry a ParticleSystem.
                if (ps.isEmitting)
                    ps.Stop(true);
                else if (!CurrentEffect.gameObject.activeSelf)
                    CurrentEffect.SetActive(true);
                else
                {
                    ps.Play(true);
                    foreach (var effect in CurrentEffect.GetComponentsInChildren<CFXR_Effect>())
                        effect.ResetState();
                }
            }
            if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace))
            {
                if (CurrentEffect != null)
                {
                    // Turning the effect off and back on in the same frame restarts it through its
                    // disable and enable.
                    CurrentEffect.SetActive(false);
                    CurrentEffect.SetActive(true);
                }
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                PreviousEffect();
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                NextEffect();
            }
            // A left click restarts the effect only if the ray from the OrbitPivot camera hits
            // some collider.
            if (Input.GetMouseButtonDown(0) && Physics.Raycast(OrbitPivot.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition)))
            {
                if (CurrentEffect != null)
                {
                    CurrentEffect.SetActive(false);
                    CurrentEffect.SetActive(true);
                }
            }
            if (Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
            {
                ResetCam();
            }
            var scroll = Input.GetAxis("Mouse ScrollWheel");
            if (scroll != 0)
                Camera.main.transform.Translate(Vector3.forward * (scroll < 0f ? -1f : 1f), Space.Self);
        }

        public void ToggleSlowMo()
        {
            slowMotion = !slowMotion;
            // The time scale is global, so slow motion slows everything that runs on scaled time,
            // including the camera orbit in Update.
            Time.timeScale = slowMotion ? 0.33f : 1f;
            var c = Color.white;
            // Alpha 1 marks an option as on and 0.33 marks it as off, and every toggle uses this
            // pair.
            c.a = slowMotion ? 1f : 0.33f;
            SlowMoImage.color = c;
            SlowMoText.color = c;
        }

        public void ToggleCamera()
        {
            rotateCamera = !rotateCamera;
            var c = Color.white;
            c.a = rotateCamera ? 1f : 0.33f;
            CameraImage.color = c;
            CameraText.color = c;
        }

        public void ToggleGround()
        {
            showGround = !showGround;
            Ground.SetActive(showGround);
            var c = Color.white;
            c.a = showGround ? 1f : 0.33f;
            GroundImage.color = c;
            GroundText.color = c;
        }

        public void ToggleCameraShake()
        {
            CFXR_Effect.GlobalDisableCameraShake = !CFXR_Effect.GlobalDisableCameraShake;
            var c = Color.white;
            // The alpha test is inverted because the static flag means disabled, so alpha 1 shows
            // that shake is active.
            c.a = CFXR_Effect.GlobalDisableCameraShake ? 0.33f : 1f;
            ShakeImage.color = c;
            ShakeText.color = c;
        }

        public void ToggleEffectsLights()
        {
            CFXR_Effect.GlobalDisableLights = !CFXR_Effect.GlobalDisableLights;
            var c = Color.white;
            c.a = CFXR_Effect.GlobalDisableLights ? 0.33f : 1f;
            EffectsLightsImage.color = c;
            EffectsLightsText.color = c;
        }

        public void ToggleBloom()
        {
            // BloomEffect is only enabled or disabled here, so any MonoBehaviour can fill this
            // slot.
            BloomEffect.enabled = !BloomEffect.enabled;
            var c = Color.white;
            c.a = !BloomEffect.enabled ? 0.33f : 1f;
            BloomImage.color = c;
            BloomText.color = c;
        }

        public void ResetCam()
        {
            Camera.main.transform.position = camInitialPosition;
            Camera.main.transform.rotation = camInitialRotation;
        }

        public void NextEffect()
        {
            index++;
            WrapIndex();
            PlayAtIndex();
        }

        public void PreviousEffect()
        {
            index--;
            WrapIndex();
            PlayAtIndex();
        }

        void WrapIndex()
        {
            // With 5 effects, an index of -1 becomes 4 and an index of 5 becomes 0.
            if (index < 0)
                index = effectsList.Length - 1;
            if (index >= effectsList.Length)
                index = 0;
        }

        public void PlayAtIndex()
        {
            // CurrentEffect is null only on the first call from Awake, when nothing has been shown
            // yet.
            if (CurrentEffect != null)
            {
                CurrentEffect.SetActive(false);
            }
            CurrentEffect = effectsList[index];
            CurrentEffect.SetActive(true);
            UpdateLabels();
        }

        void UpdateLabels()
        {
            EffectNameLabel.text = CurrentEffect.name;
            // The counter is one-based, so index 2 of 5 effects shows "3/5".
            EffectCounterLabel.text = string.Format("{0}/{1}", (index + 1), effectsList.Length);
        }
    }
}
