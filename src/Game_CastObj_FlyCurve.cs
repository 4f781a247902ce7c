/*
 * Unity component whose Start and Update bodies are empty, so it adds no behavior.
 */
using UnityEngine;

public class Game_CastObj_FlyCurve : MonoBehaviour
{
    void Update()
    {

    }
    void Start()
    {

    }
}
