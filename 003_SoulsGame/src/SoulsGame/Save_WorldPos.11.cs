using System.Collections.Generic;
using System.Text;

namespace SoulsGame
{
    public partial class Save_WorldPos
    {
        private void BuildSpaceQuests()
        {
            _quest = new List<Save_Quest>(5);
            var num = GameState.PlayerStats._lv;
            if (GameState.PlayerStats.rNextLv != num)
            {
                num++;
            }

            num = Helpers.Max(num, 0);
            var stringBuilder = new StringBuilder();
            // Space-separated level keys from -1 to num, e.g. num 3 gives "-1 0 1 2 3".
            for (var i = -1; i <= num; i++)
            {
                stringBuilder.Append(i);
                if (i != num)
                {
                    stringBuilder.Append(' ');
                }
            }

            var list = Cfg_Quest.Inst.GetQuestList(stringBuilder.ToString(), false);
            list.RemoveAll(QuestFilters.Instance.IsExcludedQuest);
            // Half the sub-node count, capped at 2; null counts as zero, so five sub-nodes give 2.
            var num2 = (_subNodes != null ? _subNodes.Count : 0) >> 1;
            num2 = Helpers.Min(num2, 2);
            var num3 = Helpers.RandomRange(2, num2 + 1);
            var num4 = 0;
            while (num4 < num3)
            {
                // Offers fewer quests when eligible ones run out.
                if (list.Count < 1)
                {
                    break;
                }

                var json_Quest = Helpers.PickWeighted<Json_Quest>(list, 1);
                // Removing the pick keeps a quest from being offered twice.
                list.Remove(json_Quest);
                var item = StatCalculator.CreateQuest(json_Quest);
                item._from = _id;
                _quest.Add(item);
                num4++;
            }
        }
    }
}
