/*
 * Empty MonoBehaviour that NetHttpResolver adds to a GameObject to host its request coroutines.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace CommonCode
{
    class NetHttpUpdater : MonoBehaviour
    {
    }
}
