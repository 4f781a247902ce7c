/*
 * On an "objStop" message about the current context object, this adds a "common_slide" card to the
 * draw pile and starts a draw routine. It skips the card when the event is a Save_Card, the pool
 * recycler is locked, or the hand already holds 10 or more cards. Awake registers the component
 * with its Game_XObj.
 */
namespace SoulsGame
{
    using UnityEngine;

    public class Game_ExPlayerRule : MonoBehaviour, IMessageReceiver
    {
        private void Awake()
        {
            GetComponent<Game_XObj>()?.addCell(this);
        }

        public void onMsg(string msg, object data = null)
        {
            if (msg != "objStop")
            {
                return;
            }

            // Unboxing throws if data is not exactly this five-element tuple.
            var (objShell, objDriver, objEvent, posNow, posNext) = ((Game_XObj, Game_XObj, object, Vector3, Vector3))data;
            if (objShell != GameFlow.Context)
            {
                return;
            }
            if (objEvent is Save_Card)
            {
                return;
            }

            if (GameFlow.PoolRecycler.IsLocked)
            {
                return;
            }

            if (GameFlow.PoolRecycler.Hands.Count >= 10)
            {
                return;
            }

            var res = CardDraw.CreateCard("common_slide", 0);

            res.Json_Placeholder();
            // If TryShowGuide returns true, five cards are drawn; otherwise only one is drawn.
            if (CardDraw.TryShowGuide("guide_2"))
            {
                GameFlow.PoolRecycler.DrawPile.Add(res);
                SharedRunner.StartRoutine(GameFlow.DrawCards(5));
            }
            else
            {
                GameFlow.PoolRecycler.DrawPile.Add(res);
                SharedRunner.StartRoutine(GameFlow.DrawCards(1));
            }
        }
    }
}
