using System;

using UnityEngine;

/// <summary>Main entry point for the Unity 2D Toolkit library.</summary>
/** 
 * tk2dSystem handles interfacing with the assets that create tk2d.
 */
public class tk2dSystem : ScriptableObject
{
    /// <summary>Prefix used for resources loaded by GUID</summary>
    public const string guidPrefix = "tk2d/tk2d_";

    /// <summary>Unlocalized asset name for tk2dSystem (tk2d/tk2dSystem)</summary>
    public const string assetName = "tk2d/tk2dSystem"; // DO NOT REMOVE

    /// <summary>Unlocalized classic asset name (tk2dSystem.asset)</summary>
    public const string assetFileName = "tk2dSystem.asset"; // DO NOT REMOVE

    [System.NonSerialized]
    /// <summary>
    /// Array of asset platforms compiled in to tk2d.
    /// Do not edit this.
    /// </summary>
    public tk2dAssetPlatform[] assetPlatforms = new tk2dAssetPlatform[] {
		new tk2dAssetPlatform("1x", 1.0f), // default platform
		new tk2dAssetPlatform("2x", 2f),
		new tk2dAssetPlatform("4x", 4f),
	};

    #region Asset_Management

    // Instance of tk2dSystem
    private static tk2dSystem _inst = null;
    private static string currentPlatform = "";

    /// <summary>
    /// The currently active platform
    /// </summary>
    public static string CurrentPlatform { get { return currentPlatform; } 
        set { if (value != currentPlatform) { currentPlatform = value; } } }

    /// <summary>
    /// Selects the asset for the specified platform
    /// </summary>
    public static tk2dAssetPlatform GetAssetPlatform(string platformName)
    {
        tk2dSystem sys = inst_NoCreate;
        if (sys == null) return null;

        for (int i = 0; i < sys.assetPlatforms.Length; ++i) {
            if (sys.assetPlatforms[i].name == platformName) {
                return sys.assetPlatforms[i];
            }
        }
        return null;
    }

    // Tolerant of missing types
    T LoadResourceByName<T>(string name) where T : UnityEngine.Object {
        // Never cache here, this might be compiled out in builds
        tk2dResource res = Resources.Load(tk2dSystem.guidPrefix + name, typeof(tk2dResource)) as tk2dResource;
        if (!System.Object.ReferenceEquals(res, null)) {
            return res.objectReference as T;
        }
        else {
            return null;
        }
    }

    T LoadResourceAssetWithName<T>(string name) where T : UnityEngine.Object {
        for (int i = 0; i < allResourceEntries.Length; ++i) {
            if (!System.Object.ReferenceEquals(allResourceEntries[i], null)) {
                if (allResourceEntries[i].assetName == name) {
                    return LoadResourceByName<T>(allResourceEntries[i].assetGUID);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Gets the applicable tk2d resource for the current tk2d platform.
    /// This requires the resource to have been built using tk2d.
    /// </summary>
    public static T GetResourceObject<T>(string name) where T : UnityEngine.Object {
        return inst.LoadResourceByName<T>(name);
    }

    /// <summary>
    /// Gets a tk2d resource by its asset name.
    /// </summary>
    public static T GetResourceByName<T>(string name) where T : UnityEngine.Object {
        return inst.LoadResourceAssetWithName<T>(name);
    }

    // Singleton instance of this object
    // WARNING: Will always create an instance if it doesn't exist
    // This is so it integrates easier with the previous incarnation.
    public static tk2dSystem inst {
        get {
            if (System.Object.ReferenceEquals(_inst, null)) {
                _inst = Resources.Load(assetName, typeof(tk2dSystem)) as tk2dSystem;
                if (System.Object.ReferenceEquals(_inst, null)) // still null
                    _inst = ScriptableObject.CreateInstance<tk2dSystem>();
                DontDestroyOnLoad(_inst);
            }

            return _inst;
        }
    }

    // Singleton instance which doesn't inadvertently create one
    public static tk2dSystem inst_NoCreate {
        get {
            if (System.Object.ReferenceEquals(_inst, null)) {
                _inst = Resources.Load(assetName, typeof(tk2dSystem)) as tk2dSystem;
            }
            return _inst;
        }
    }
    #endregion

    #region Non-Static
    // Do not use, singleton object
    // Use tk2dSystem.inst instead
    tk2dSystem() { }

    // Set from the outside
    [SerializeField]
    private tk2dResourceTocEntry[] allResourceEntries = new tk2dResourceTocEntry[0];
    #endregion

    public static bool OverrideBuildMaterial { get { 

		return false; 
		} }
}
