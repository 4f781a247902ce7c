/*
 * Shows an averaged frame rate in a UI Text, refreshing it once per UpdateInterval seconds. Each
 * OnRenderObject call counts a frame and sums Time.deltaTime; when the countdown expires, it
 * divides frames by elapsed time, writes the text and resets the counters. Start disables the
 * component if no Text is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CommonCode
{
    public class Ui_Fps : MonoBehaviour
    {
        private void Start()
        {
            if (!this.FpsText)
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
            if (this.timeLeft <= 0.0)
            {
                // This averages over the whole interval rather than the last frame: 30 frames
                // across 0.5 s of summed time gives 60.
                float fps = this.frames / this.accum;
                string text;
                if (this.ShowScreenSize)
                {
                    text = string.Format("<{0}x{1}>{2:F0} FPS", new object[]
                    {
                        Screen.width,
                        Screen.height,
                        fps
                    });
                }
                else
                {
                    text = string.Format("{0:F0} FPS", new object[]
                    {
                        fps
                    });
                }
                this.FpsText.text = text;
                // The countdown restarts at the full interval, so any overshoot below zero is
                // dropped, and both counters start again from zero.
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
