using UnityEngine;

namespace CartoonFX
{
    /// <summary>
    /// Drives an effect's extras over its lifetime: a short camera shake and a fading light. The two
    /// global switches turn them off for every effect; ResetState starts them over on replay.
    /// </summary>
    public class CFXR_Effect : MonoBehaviour
    {
        public static bool GlobalDisableCameraShake;
        public static bool GlobalDisableLights;

        [SerializeField] float shakeDuration = 0.3f;
        [SerializeField] float shakeStrength = 0.1f;
        [SerializeField] float lightDuration = 0.5f;

        float time;
        Light effectLight;
        float lightIntensity;
        Transform shakenCamera;
        Vector3 shakeOffset;

        void Awake()
        {
            effectLight = GetComponentInChildren<Light>(true);
            if (effectLight != null) lightIntensity = effectLight.intensity;
        }

        void OnEnable()
        {
            ResetState();
        }

        void OnDisable()
        {
            StopShake();
        }

        public void ResetState()
        {
            time = 0f;
            StopShake();
            if (effectLight != null)
            {
                effectLight.intensity = lightIntensity;
                effectLight.enabled = !GlobalDisableLights;
            }
        }

        void Update()
        {
            time += Time.deltaTime;

            StopShake();
            if (!GlobalDisableCameraShake && time < shakeDuration && Camera.main != null)
            {
                shakenCamera = Camera.main.transform;
                float strength = shakeStrength * (1f - time / shakeDuration);
                shakeOffset = Random.insideUnitSphere * strength;
                shakenCamera.localPosition += shakeOffset;
            }

            if (effectLight != null)
            {
                effectLight.enabled = !GlobalDisableLights && time < lightDuration;
                effectLight.intensity = lightIntensity * Mathf.Clamp01(1f - time / lightDuration);
            }
        }

        void StopShake()
        {
            if (shakenCamera != null) shakenCamera.localPosition -= shakeOffset;
            shakenCamera = null;
            shakeOffset = Vector3.zero;
        }
    }
}
