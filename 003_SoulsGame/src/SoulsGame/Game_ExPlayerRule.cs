namespace SoulsGame
{
    using UnityEngine;

    public class Game_ExPlayerRule : MonoBehaviour, IObjStatusView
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

            // data must be exactly this five-value tuple; anything else, including null, throws
            // here rather than returning.
            var (objShell, objDriver, objEvent, posNow, posNext) = ((Game_XObj, Game_XObj, object, Vector3, Vector3))data;
            if (objShell != GameContext.Player)
            {
                return;
            }
            // A stop on a Save_Card event never grants a card.
            if (objEvent is Save_Card)
            {
                return;
            }

            if (GameContext.ObjectPools.IsLocked)
            {
                return;
            }

            // Hand is capped at ten cards; at ten or more nothing is created.
            if (GameContext.ObjectPools.HandCards.Count >= 10)
            {
                return;
            }

            var res = StatCalculator.CreateCard("common_slide", 0);

            res.Init();
            // Both branches queue the same card; only the dispatched slot differs, 5 versus 1.
            if (StatCalculator.HasFlag("guide_2"))
            {
                GameContext.ObjectPools.NewCards.Add(res);
                CardDispatcher.Dispatch(GameContext.GetSlot(5));
            }
            else
            {
                GameContext.ObjectPools.NewCards.Add(res);
                CardDispatcher.Dispatch(GameContext.GetSlot(1));
            }
        }
    }
}
