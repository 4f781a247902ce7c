/*
 * Each frame, destroys its own GameObject once it has no child transforms left.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class CFX_AutodestructWhenNoChildren : MonoBehaviour
{
    void Update()
    {
        if (transform.childCount == 0)
        {
            Destroy(gameObject);
        }
    }
}
