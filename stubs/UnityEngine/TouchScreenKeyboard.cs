// Stand-in for UnityEngine.TouchScreenKeyboard: the on-screen keyboard. Nothing is drawn; the
// keyboard keeps the text it was opened with, and a run or a test types into it by setting text
// and status (as Input reads a state that a run sets).
namespace UnityEngine
{
    public enum TouchScreenKeyboardType { Default, ASCIICapable }

    public class TouchScreenKeyboard
    {
        public enum Status { Visible, Done, Canceled, LostFocus }

        public static bool hideInput;

        /// <summary>The keyboard opened last, for a run or a test to type into.</summary>
        public static TouchScreenKeyboard current;

        public string text;
        public bool active = true;
        public Status status = Status.Visible;

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert)
        {
            return current = new TouchScreenKeyboard { text = text ?? "" };
        }
    }
}
