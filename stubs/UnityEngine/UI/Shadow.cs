// Stand-in for UnityEngine.UI.Shadow: keeps its effect distance; rendering is not rebuilt.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Shadow : UIBehaviour
    {
        [SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);
        public Vector2 effectDistance { get => m_EffectDistance; set => m_EffectDistance = value; }
    }
}
