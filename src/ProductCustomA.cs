using UnityEngine;

public class ProductCustomA : IActivatable
{
    /// <summary>
    /// Found by CommandRouter.ScanTypes, which registers it under "ProductCustomA".
    /// </summary>
    static IBehaviour create(object[] args)
    {
        return new ProductCustomA();
    }

    public void LogProductCustomBRun()
    {
        Debug.Log("ProductCustomA run");
    }
}
