using System;
using UnityEngine;

public partial class tk2dUIProgressBar : MonoBehaviour {
    private Vector2 startPosition = Vector2.zero;
    private Vector2 endPosition = Vector2.zero;
    private Vector2 currentPosition = Vector2.zero;
    public string CompletionMessage = "";

    /// <summary>
    /// Stays null while Completed has no listeners.
    /// </summary>
    private Action completedHandlers;

    public event Action Completed {
        add { completedHandlers += value; }
        remove { completedHandlers -= value; }
    }

    void Start () {
        InitializeBarDimensions();
        // Routes percent through the Value setter once, after the bar dimensions are initialized.
        Value = percent;
    }
}
