/*
 * While enabled, shows a random number as particle text every 1.5 seconds, starting at once;
 * disabling stops the repeats and clears the effect.
 */
using UnityEngine;

namespace CartoonFX
{
    public class CFXR_Demo_RandomText : MonoBehaviour
    {
        public ParticleSystem TextEffect;
        public CFXR_ParticleText_Runtime TextRenderer;

        void OnEnable ()
        {
            InvokeRepeating("RandomizeText", 0, 1.5f);
        }

        void OnDisable ()
        {
            CancelInvoke("RandomizeText");
            TextEffect.Clear(true);
        }

        private void RandomizeText()
        {
            int rand = UnityEngine.Random.Range(10, 1000);
            // Bigger numbers get bigger characters: 10 gives scale 0.805, 999 gives about 1.3.
            TextRenderer.CharScale = Mathf.Lerp(0.8f, 1.3f, rand / (float)1000);

            TextRenderer.GenerateText(rand.ToString());
            TextEffect.Play(true);
        }
    }
}
