/*
 * On Awake, dispatches two named commands and calls LogProductCustomBRun on each result.
 */
using System;
using UnityEngine;

public class FactoryTest : MonoBehaviour
{
    public FactoryTest ()
    {
    }

    private void Awake()
    {
        (CommandRouter.Dispatch("ProductCustomA", Array.Empty<object>()) as IActivatable).LogProductCustomBRun();
        (CommandRouter.Dispatch("ProductCustomB", Array.Empty<object>()) as IActivatable).LogProductCustomBRun();
    }
}
