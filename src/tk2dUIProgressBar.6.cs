/*
 * Declares a parameterless Completed event that handlers can subscribe to.
 */
using System;
using UnityEngine;

public partial class tk2dUIProgressBar : MonoBehaviour
{


    public event Action Completed;
}
