using UnityEngine;
using UnityEngine.UI;

namespace CommonCode
{
    public class Ui_Fps : MonoBehaviour
    {
        private void Start()
        {
            // Unity treats a missing or destroyed label as false. Disabling the component stops
            // the render callbacks, so FpsText is never used while unset.
            bool flag = !this.FpsText;
            if (flag)
            {
                this.enabled = false;
                return;
            }
            this.timeLeft = this.UpdateInterval;
        }

        private void OnRenderObject()
        {
            this.timeLeft -= Time.deltaTime;
            this.accum += Time.deltaTime;
            this.frames += 1;
            bool flag = this.timeLeft <= 0.0;
            if (flag)
            {
                // Average rate over the window, not the last frame: 30 frames over 0.5 seconds
                // gives 60 FPS.
                float num = ( float )this.frames / this.accum;
                bool flag2 = this.ShowScreenSize;
                string text;
                if (flag2)
                {
                    text = string.Format("<{0}x{1}>{2:F0} FPS", new object[]
                    {
                        Screen.width,
                        Screen.height,
                        num
                    });
                }
                else
                {
                    text = string.Format("{0:F0} FPS", new object[]
                    {
                        num
                    });
                }
                this.FpsText.text = text;
                // Resetting drops any overshoot past zero.
                this.timeLeft = this.UpdateInterval;
                this.accum = 0f;
                this.frames = 0;
            }
        }

        public Text FpsText;

        public bool ShowScreenSize;

        public float UpdateInterval = 0.5f;

        private float accum;

        private int frames;

        private float timeLeft;
    }
}
