/*
 * Exit quits the running player with exit code 0.
 */
using UnityEngine;

namespace MedievalKingdomUI.Scripts
{
    public class ExitButtonController : MonoBehaviour
    {
        public void Exit()
{
    // Unity ignores this call while playing inside the editor.
    Application.Quit(0);
}
    }
}
