// Stand-in for UnityEngine.GUI, the immediate-mode GUI drawn from OnGUI. Nothing is drawn: each
// pass (the engine runs OnGUI once a frame) records the labels shown, and a slider gives back its
// value, or the value a run or a test has dragged it to.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        static readonly List<string> s_Labels = new List<string>();
        static readonly Dictionary<int, float> s_Dragged = new Dictionary<int, float>();
        static int s_Slider;

        /// <summary>The label texts of the last OnGUI pass, in drawing order.</summary>
        public static IReadOnlyList<string> Labels => s_Labels;

        /// <summary>Drags the n-th horizontal slider of the next pass (0 = the first drawn) to a value.</summary>
        public static void DragSlider(int index, float value) => s_Dragged[index] = value;

        internal static void BeginPass() { s_Labels.Clear(); s_Slider = 0; }
        internal static void Reset() { s_Labels.Clear(); s_Dragged.Clear(); s_Slider = 0; }

        public static void Label(Rect position, string text) => s_Labels.Add(text ?? "");

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            int index = s_Slider++;
            if (s_Dragged.TryGetValue(index, out float dragged)) { s_Dragged.Remove(index); value = dragged; }
            return Mathf.Clamp(value, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));
        }
    }
}
