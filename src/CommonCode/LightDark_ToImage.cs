/*
 * Assigns the texture from the LightDark singleton to this object's required RawImage once, in
 * Start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CommonCode
{
    [RequireComponent(typeof(RawImage))]
    public class LightDark_ToImage : MonoBehaviour
    {
        private void Start()
        {
            GetComponent<RawImage>().texture = LightDark.Instance.Texture;
        }
    }
}
