using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace SoulsGame
{
    public class Ui_Dungeon_Node : MonoBehaviour
    {
        public Image DungeonIcon;
        public Text Text_DungeonNodeName;
        public Save_DungeonNode SaveFile;

        /// <summary>
        /// Recast on each access; null when this object's transform isn't a RectTransform.
        /// </summary>
        public RectTransform Rect => transform as RectTransform;
    }
}
