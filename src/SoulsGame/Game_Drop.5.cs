using UnityEngine;

namespace SoulsGame
{
    /// <summary>
    /// Game_Drop
    /// </summary>
    public partial class Game_Drop : MonoBehaviour
    {
        /// <summary>
        /// Sets the dropped item and places the drop in the world.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="count"></param>
        /// <param name="worldPos"></param>
        public void PlaceDrop(string id, int count, UnityEngine.Vector3 worldPos)
        {
            itemId = id;
            quantity = count;
            transform.parent = GameFlow.CameraBounds.GetDropRoot();
            // World position is assigned after parenting, so the drop lands at the converted point
            // whatever the container's own transform is.
            transform.position = CardDraw.ToPosition(worldPos);
        }
    }
}
