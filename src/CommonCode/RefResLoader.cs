/*
 * Lets static code run coroutines by lazily creating one persistent GameObject holding this
 * component and starting each routine on it.
 */
using System.Collections;

using UnityEngine;

namespace CommonCode
{
    public class RefResLoader : MonoBehaviour
    {
        private static RefResLoader instance;

        private static RefResLoader Instance
        {
            get
            {
                // Unity's overloaded == also reports a destroyed component as null, so a destroyed
                // holder gets recreated.
                if (instance == null)
                {
                    GameObject holder = new GameObject("RefResLoader");
                    instance = holder.AddComponent<RefResLoader>();
                    // Keeps started routines running across scene loads.
                    DontDestroyOnLoad(holder);
                }
                return instance;
            }
        }

        public static void load(IEnumerator routine)
        {
            Instance.StartCoroutine(routine);
        }
    }
}
