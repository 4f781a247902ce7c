// Stand-in for UnityEngine.UI.InputField: a Selectable that keeps the text typed into it (a run or
// a test sets it as a player would).
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [SerializeField] string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
    }
}
