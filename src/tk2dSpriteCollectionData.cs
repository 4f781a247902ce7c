/*
 * Holds a built set of sprite definitions with their materials and textures, and picks which
 * collection object actually serves them. Every lookup goes through inst, which on first use
 * either loads a per-platform collection by matching spriteNames against the current platform, or
 * uses this object, and then runs Init. Init builds the runtime material array and sets each
 * definition's materialInst, and a non-null DestroyMaterials marks that work as done. Name lookups
 * use a dictionary built on demand. UnloadTextures, ResetPlatformData and OnDestroy release
 * generated textures and material copies, so a later Init builds them again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("2D Toolkit/Backend/tk2dSpriteCollectionData")]
public class tk2dSpriteCollectionData : MonoBehaviour {
    public const int CurrentVersion = 3;
    public int version = 0;
    public bool UseTrimming = false;
    public bool CreateMaterialInstances = false;
    bool dd = false;
    public bool isValid {
        get { return dd; }
        set { dd = value; }
    }

    public tk2dSpriteDefinition[] spriteDefinitions;
    Dictionary<string, int> spriteNameLookup;

    public bool premultipliedAlpha;
    public bool enableMipmaps;
    public Material material;
    public Material[] BuildMaterials;

    [System.NonSerialized]
    public Material[] DestroyMaterials;

    public Texture[] textures;
    public bool generateMipmaps;
    public bool allowMultipleAtlases;
    public string assetPath;
    public string defaultPlatformName;
    public bool isPlatformOverride;
    public int buildKey;
    public bool autoRefresh;
    public bool hasPlatformData;
    public string[] spriteNames;
    public string[] platformGuids;

    private tk2dSpriteCollectionData platformData;

    [System.NonSerialized]
    public Texture2D[] generatedTextures = new Texture2D[0];
    public TextAsset[] textAssets = new TextAsset[0];
    public int[] materialIds = new int[0];
    public FilterMode textureFilterMode = FilterMode.Bilinear;

    public string guid = "";
    public float scale = 1.0f;
    public float resolutionScale = 1.0f;
    public string notes = "";

    public static readonly string internalResourcePrefix = "tk2dInternal$.";

    public int Count {
        // Counts the definitions of the resolved collection, which may be a different object than
        // this one.
        get { return inst.spriteDefinitions.Length; }
    }

    /// <summary>
    /// Resolves the collection once and caches it in platformData, but still calls Init on every
    /// access; Init returns at once after its first run.
    /// </summary>
    public tk2dSpriteCollectionData inst
    {
        get
        {
            if (platformData == null)
            {
                if (hasPlatformData)
                {
                    string plat = tk2dSystem.CurrentPlatform;
                    string v = "";
                    // spriteNames and platformGuids are read as parallel arrays here. The guid at
                    // the same index as the matching platform name is the one loaded.
                    for (int i = 0; i < spriteNames.Length; ++i)
                    {
                        if (spriteNames[i] == plat) {
                            v = platformGuids[i];
                            break;
                        }
                    }
                    // If no platform name matches, the first guid is the fallback. For example,
                    // with names [a, b] and current platform c, platformGuids[0] is loaded.
                    if (v.Length == 0) v = platformGuids[0];
                    platformData = tk2dSystem.GetResourceObject<tk2dSpriteCollectionData>(v);
                }
                else
                {
                    platformData = this;
                }
            }
            platformData.Init();
            return platformData;
        }
    }

    private void Init() {
        // DestroyMaterials is not serialized, so it is null on a fresh load. ResetPlatformData and
        // DestroyMaterialInstances set it back to null, which lets Init run again.
        if (DestroyMaterials != null) return;
        if (spriteDefinitions == null) spriteDefinitions = new tk2dSpriteDefinition[0];
        if (BuildMaterials == null) BuildMaterials = new Material[0];
        DestroyMaterials = new Material[BuildMaterials.Length];
        if (CreateMaterialInstances) {
            // With the override on, every slot gets a new material from one fixed shader, and the
            // build materials are not copied.
            if (tk2dSystem.OverrideBuildMaterial) {
                for (int i = 0; i < BuildMaterials.Length; ++i)
                    DestroyMaterials[i] = new Material(Shader.Find("tk2d/BlendVertexColor"));
            }
            else {
                bool assignTextures = false;
                if (textAssets.Length > 0) {
                    assignTextures = true;
                    generatedTextures = new Texture2D[textAssets.Length];
                    for (int i = 0; i < textAssets.Length; ++i) {
                        // The 4x4 size is only a starting size. LoadImage replaces it with the
                        // size of the decoded image.
                        Texture2D tex = new Texture2D(4, 4, TextureFormat.ARGB32, generateMipmaps);
                        tex.LoadImage(textAssets[i].bytes);
                        generatedTextures[i] = tex;
                        tex.filterMode = textureFilterMode;
                        // The second argument drops the CPU-side copy of the pixels once they are
                        // uploaded.
                        tex.Apply(generateMipmaps, true);
                    }
                }
                for (int i = 0; i < BuildMaterials.Length; ++i) {
                    DestroyMaterials[i] = UnityEngine.Object.Instantiate<Material>(BuildMaterials[i]);
                    if (assignTextures) {
                        // When materialIds is empty, every material uses generatedTextures[0].
                        // Otherwise materialIds must have at least as many entries as
                        // BuildMaterials.
                        int textureIndex = materialIds.Length == 0 ? 0 : materialIds[i];
                        DestroyMaterials[i].mainTexture = generatedTextures[textureIndex];
                    }
                }
            }
            for (int i = 0; i < spriteDefinitions.Length; ++i) {
                tk2dSpriteDefinition def = spriteDefinitions[i];
                // Each definition's materialId must be a valid index into BuildMaterials, because
                // DestroyMaterials has the same length.
                def.materialInst = DestroyMaterials[def.materialId];
            }
        }
        else {
            // Without instances, the build materials are shared directly, and definitions keep
            // using their own material.
            for (int i = 0; i < BuildMaterials.Length; ++i) {
                DestroyMaterials[i] = BuildMaterials[i];
            }
            for (int i = 0; i < spriteDefinitions.Length; ++i) {
                tk2dSpriteDefinition def = spriteDefinitions[i];
                def.materialInst = def.material;
            }
        }
        // Registration is undone in ResetPlatformData.
        tk2dEditorSpriteDataUnloader.Register(this);
    }

    public void InitDictionary() {
        if (spriteNameLookup == null) {
            // If two definitions have the same name, the later index overwrites the earlier one.
            spriteNameLookup = new Dictionary<string, int>(spriteDefinitions.Length);
            for (int i = 0; i < spriteDefinitions.Length; ++i) {
                spriteNameLookup[spriteDefinitions[i].name] = i;
            }
        }
    }

    public void ClearDictionary() {
        spriteNameLookup = null;
    }

    // Material ids
    public void InitMaterialIds() {
        // UseTrimming is set to true at the end of this method, so a second call returns here and
        // keeps the ids already assigned.
        if (inst.UseTrimming) return;

        // setup mapping
        int firstValidIndex = -1;
        Dictionary<Material, int> mapping = new Dictionary<Material, int>();
        // Null slots are skipped. A material that appears twice maps to its last index.
        for (int i = 0; i < inst.BuildMaterials.Length; ++i) {
            if (firstValidIndex == -1 && inst.BuildMaterials[i] != null) firstValidIndex = i;
            if (inst.BuildMaterials[i] != null) mapping[inst.BuildMaterials[i]] = i;
        }
        if (firstValidIndex == -1) {
            Debug.LogError("Init material ids failed.");
            return;
        }
        foreach (tk2dSpriteDefinition def in inst.spriteDefinitions) {
            // A definition whose material is not among the build materials gets the first non-null
            // slot. For example, with BuildMaterials [null, A, B], a definition using material C
            // gets id 1.
            if (!mapping.TryGetValue(def.material, out def.materialId)) def.materialId = firstValidIndex;
        }
        inst.UseTrimming = true;
    }

    // Maps names to indices
    public int GetSpriteIdByName(string name) {
        return GetSpriteIdByName(name, 0);
    }
    public int GetSpriteIdByName(string name, int defaultValue) {
        inst.InitDictionary();
        int id = defaultValue;
        // TryGetValue overwrites id even when it fails, so defaultValue is returned explicitly on
        // a miss.
        if (!inst.spriteNameLookup.TryGetValue(name, out id)) {
            return defaultValue;
        }
        return id;
    }

    // Get sprite data
    public tk2dSpriteDefinition GetSpriteDefinition(string name) {
        // -1 is used as the default so a missing name can be told apart from id 0.
        int index = GetSpriteIdByName(name, -1);
        if (index == -1) return null; else return inst.spriteDefinitions[index];
    }

    public bool IsValidSpriteId(int id) {
        // Ids out of range give false instead of throwing, and in-range ids still depend on the
        // definition's own Valid flag.
        if (id < 0 || id >= inst.spriteDefinitions.Length) {
            return false;
        }
        return inst.spriteDefinitions[id].Valid;
    }

    public int FirstValidIndex {
        get {
            tk2dSpriteCollectionData coll = inst;
            for (int i = 0; i < coll.spriteDefinitions.Length; ++i) {
                if (coll.spriteDefinitions[i].Valid) {
                    return i;
                }
            }
            // -1 means no definition is valid, and also covers an empty collection.
            return -1;
        }
    }

    public tk2dSpriteDefinition FirstValidDefinition {
        get {
            foreach (tk2dSpriteDefinition def in inst.spriteDefinitions) {
                if (def.Valid) return def;
            }
            return null;
        }
    }

    // Unloads textures for this set
    public void UnloadTextures() {
        tk2dSpriteCollectionData data = inst;
        // Each entry is cast to Texture2D, so any other Texture type in textures throws here.
        foreach (Texture tex in data.textures) Resources.UnloadAsset((Texture2D)tex);

        data.DestroyMaterialInstances();
        data.DestroyGeneratedTextures();
    }

    private void DestroyMaterialInstances() {
        if (CreateMaterialInstances) {
            // Only instanced materials are destroyed. Shared build materials are left alone
            // because they belong to the assets.
            foreach (Material mat in DestroyMaterials) UnityEngine.Object.DestroyImmediate(mat);
        }
        DestroyMaterials = null;
    }

    private void DestroyGeneratedTextures() {
        foreach (Texture2D tex in generatedTextures) UnityEngine.Object.DestroyImmediate(tex);
        // An empty array is left behind so later foreach loops over generatedTextures still work.
        generatedTextures = new Texture2D[0];
    }

    public void ResetPlatformData() {
        tk2dEditorSpriteDataUnloader.Unregister(this);
        if (platformData != null) {
            // Generated textures are cleared on both the resolved platform collection and this
            // object, because either one may have run Init.
            platformData.DestroyGeneratedTextures();
        }
        DestroyGeneratedTextures();
        // Clearing the cache makes the next inst access pick the platform collection again.
        if (platformData) platformData = null;
        DestroyMaterials = null;
    }

    private void OnDestroy() {
        if (isValid) {
            // When isValid is set, the build materials themselves are destroyed. Otherwise only
            // the instanced copies and generated textures are destroyed.
            foreach (Material mat in BuildMaterials) UnityEngine.Object.DestroyImmediate(mat);
        } else if (CreateMaterialInstances) {
            if (DestroyMaterials != null) {
                foreach (Material mat in DestroyMaterials) UnityEngine.Object.DestroyImmediate(mat);
            }
            DestroyMaterials = new Material[0];
            foreach (Texture2D tex in generatedTextures) UnityEngine.Object.DestroyImmediate(tex);
            generatedTextures = new Texture2D[0];
        }
        ResetPlatformData();
    }

    public static tk2dSpriteCollectionData CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, string[] names, Rect[] regions, Vector2[] anchors) {
        // Building is delegated to SpriteCollectionBuilder. names, regions and anchors describe
        // one sprite per index.
        return SpriteCollectionBuilder.CreateFromTexture(texture, size, names, regions, anchors);
    }

    public static tk2dSpriteCollectionData CreateFromTexturePacker(tk2dSpriteCollectionSize size, string texturePackerData, Texture texture) {
        return SpriteCollectionBuilder.CreateFromTexturePacker(size, texturePackerData, texture);
    }
}
