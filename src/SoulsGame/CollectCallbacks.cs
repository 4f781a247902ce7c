using System.Collections.Generic;

namespace SoulsGame
{
    /// <summary>
    /// One entry of a quest's collect list while Ui_Collect.init reads it: the item config the
    /// entry resolves to.
    /// </summary>
    public class CollectEntry
    {
        public Json_Item itemCfg;

        public bool MatchesItemId((string, int) listed)
        {
            return listed.Item1 == itemCfg._id;
        }
    }

    /// <summary>
    /// The callbacks Ui_Collect hands on: the gathered items go into the pack, and skill cards
    /// don't count towards fast-collect rounds.
    /// </summary>
    public class CollectCallbacks
    {
        public static readonly CollectCallbacks Instance = new CollectCallbacks();

        public void GrantResources(Dictionary<string, int> items)
        {
            CardDraw.GrantCollectedItems(items);
        }

        public bool IsNotSkillCard(Save_Card card)
        {
            return !card.rIsSkillCard;
        }
    }
}
