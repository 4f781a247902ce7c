/*
 * Empty MonoBehaviour that StateManager adds to a GameObject to start and stop coroutines.
 */
using UnityEngine;

namespace CommonCode
{
    class StateUpdater : MonoBehaviour
    {
    }
}
