using UnityEngine;

public class ProductCustomB : IActivatable
{
    /// <summary>
    /// Found by CommandRouter.ScanTypes, which registers it under "ProductCustomB".
    /// </summary>
    static IBehaviour create(object[] args)
    {
        return new ProductCustomB();
    }

    public void LogProductCustomBRun()
    {
        Debug.Log("ProductCustomB run");
    }
}
