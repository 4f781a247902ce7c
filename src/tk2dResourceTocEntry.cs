/*
 * Serializable record linking a resource GUID to an asset's name and GUID.
 */
using UnityEngine;

[System.Serializable]
public class tk2dResourceTocEntry
{
    public string resourceGUID = "";
    public string assetName = "";
	public string assetGUID = "";
}
