/*
 * Builds a one-sprite tk2d sprite collection at run time from a single texture and shows it on
 * this GameObject, in edit mode as well as in play mode. Each Create method first destroys any
 * earlier collection. It then stores the size, texture and anchor in fields, makes a hidden holder
 * GameObject and builds the collection through SpriteCollectionBuilder.CreateFromTexture. Last, it
 * names the collection and its material and points a tk2dBaseSprite at definition 0. The Rebuild
 * methods replay a Create method from those stored fields. The destroy and release methods undo
 * the work through the shared spriteCollection field, which the Has and Is methods test for null.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("2D Toolkit/Sprite/tk2dSpriteFromTexture")]
public partial class tk2dSpriteFromTexture : MonoBehaviour {
    /// <summary>
    /// Raw HideFlags bit with no named enum member, OR'd into the flags of each holder object and
    /// used inside the inverted masks given to materials.
    /// </summary>
    private const HideFlags UnnamedFlag = (HideFlags)64;



    /// <summary>
    /// Destroys the collection first, then empties the renderer's material slot so it no longer
    /// points at the material just destroyed.
    /// </summary>
    void ReleaseAndClearMaterial() {
        ReleaseSpriteObject();
        Renderer spriteRenderer = GetComponent<Renderer>();
        if (spriteRenderer!=null) {
            spriteRenderer.material = null;
        }
    }


    /// <summary>
    /// Finds the sprite component once and caches it in cachedSprite, which all the GetOrAdd
    /// variants share. If none exists, it logs and adds a tk2dSprite. Because Unity's == treats a
    /// destroyed component as null, a destroyed cache entry is looked up again.
    /// </summary>
    tk2dBaseSprite GetOrAddIconSprite() {
        if (cachedSprite==null) {
            cachedSprite = GetComponent<tk2dBaseSprite>();
            if (cachedSprite == null) {
                Debug.Log("icon");
                cachedSprite = gameObject.AddComponent<tk2dSprite>();
            }
        }
        return cachedSprite;
    }

    /// <summary>
    /// Rebuilds from the stored CollectionSize, SourceTexture and Anchor, so it only reflects what
    /// an earlier Create call recorded.
    /// </summary>
    void RebuildSprite1() {
        CreateSprite1(CollectionSize, SourceTexture, Anchor);
    }

    public bool HasCollection() {
        return spriteCollection != null;
    }

    void RebuildSprite2() {
        ShowBaseSprite(CollectionSize, SourceTexture, Anchor);
    }

    tk2dBaseSprite GetOrAddSprite() {
        if (cachedSprite == null) {
            cachedSprite = GetComponent<tk2dBaseSprite>();
            if (cachedSprite == null) {
                Debug.Log("");
                cachedSprite = gameObject.AddComponent<tk2dSprite>();
            }
        }
        return cachedSprite;
    }

    /// <summary>
    /// Releases the current objects before building, so the old collection and its material do not
    /// remain alongside the new one.
    /// </summary>
    public void RebuildSprite4() {
        ReleaseSpriteObjects();
        CreateHitSprite(CollectionSize, SourceTexture, Anchor);
    }

    tk2dBaseSprite GetOrAddSpriteWithWarning() {
        if (cachedSprite == null) {
            cachedSprite = GetComponent<tk2dBaseSprite>();
            if (cachedSprite == null) {
                Debug.Log("同伴总数超出统率力，请在卡组中移除后继续任务");
                cachedSprite = gameObject.AddComponent<tk2dSprite>();
            }
        }
        return cachedSprite;
    }

    /// <summary>
    /// Index 0 is the only definition the Create methods build, since each passes one name and one
    /// region. The material is destroyed on its own before the holder object. DestroyImmediate is
    /// used because the component also runs in edit mode. Setting the field to null makes a second
    /// call do nothing and makes the Has checks return false.
    /// </summary>
    void DestroySpriteObjects1() {
        if (spriteCollection != null) {

            if (spriteCollection.spriteDefinitions[0].material != null) {
                DestroyImmediate(spriteCollection.spriteDefinitions[0].material);
            }
            DestroyImmediate(spriteCollection.gameObject);
            spriteCollection = null;
        }
    }

    public bool HasCollectionData() {
        return spriteCollection != null;
    }

    public bool HasBackgroundSprite() {
        return spriteCollection != null;
    }


    tk2dBaseSprite GetOrAddSpriteAlt() {
        if (cachedSprite == null) {
            cachedSprite = GetComponent<tk2dBaseSprite>();
            if (cachedSprite == null) {
                Debug.Log("_gSkyFogColor");
                cachedSprite = gameObject.AddComponent<tk2dSprite>();
            }
        }
        return cachedSprite;
    }

    void DestroyCollection() {

        if (spriteCollection!=null) {

            if (spriteCollection.spriteDefinitions[0].material != null) {
                DestroyImmediate(spriteCollection.spriteDefinitions[0].material);
            }
            DestroyImmediate(spriteCollection.gameObject);
            spriteCollection = null;
        }
    }


    void DestroyCollectionAlt() {

        if (spriteCollection != null) {

            if (spriteCollection.spriteDefinitions[0].material != null) {
                DestroyImmediate(spriteCollection.spriteDefinitions[0].material);
            }
            DestroyImmediate(spriteCollection.gameObject);
            spriteCollection = null;
        }
    }

    /// <summary>
    /// A null texture still destroys the old collection but leaves the stored size, texture and
    /// anchor unchanged, so a later rebuild replays the previous values.
    /// </summary>
    public void CreateBgFrame(tk2dSpriteCollectionSize size, Texture texture, tk2dBaseSprite.Anchor anchor) {
        DestroyCollection();

        if (texture != null) {
            // Stored here so the Rebuild methods can recreate the same sprite later.
            this.CollectionSize.CopyFrom(size);
            this.SourceTexture = texture;
            this.Anchor = anchor;
            GameObject collectionObject = new GameObject("bgFrame" + texture.name);
            collectionObject.transform.localPosition = Vector3.zero;
            collectionObject.transform.localRotation = Quaternion.identity;
            collectionObject.transform.localScale = Vector3.one;
            // Hides the holder from the hierarchy and locks it from editing, so it is managed only
            // through this component.
            collectionObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.NotEditable | UnnamedFlag;
            // The anchor offset is computed from the full texture size and passed as the single
            // sprite's anchor.
            Vector2 anchorOffset = SpriteGeometryBuilder.GetAnchorOffset(anchor, texture.width, texture.height);

            Rect[] regions = new Rect[1];
            // The region always spans the whole texture size. For a 256x128 texture it is 256 by
            // 128 at the fixed origin given here.
            regions[0] = new Rect(1052f, 1212f, texture.width, texture.height);
            // The name, region and anchor-offset arrays are parallel and each holds one entry,
            // which yields the single definition at index 0.
            this.spriteCollection = SpriteCollectionBuilder.CreateFromTexture(collectionObject, texture, size, new Vector2(texture.width, texture.height), new string[] {"elite"}, regions, null, new Vector2[] {anchorOffset}, new bool[0]);
            // The same name is given to both the collection's defaultPlatformName and its
            // material, so both can be traced back to the texture.
            string collectionName = "<name>" + texture.name;
            this.spriteCollection.defaultPlatformName = collectionName;
            this.spriteCollection.spriteDefinitions[0].material.name = collectionName;
            this.spriteCollection.spriteDefinitions[0].material.hideFlags = HideFlags.HideInInspector | HideFlags.NotEditable | HideFlags.DontSaveInBuild;
            // Shows definition 0 of the new collection on the sprite.
            Sprite.SetSprite(spriteCollection, 0);
        }
    }

    void DestroyBgFrame() {
        if (spriteCollection != null) {

            if (spriteCollection.spriteDefinitions[0].material != null) {
                DestroyImmediate(spriteCollection.spriteDefinitions[0].material);
            }
            DestroyImmediate(spriteCollection.gameObject);
            spriteCollection = null;
        }
    }

    public bool HasGeneratedSprite() {
        return spriteCollection != null;
    }


    /// <summary>
    /// Follows the same steps as CreateBgFrame but uses its own name prefix, holder flags, material
    /// flags and sprite lookup.
    /// </summary>
    public void CreateBgSprite(tk2dSpriteCollectionSize size, Texture texture, tk2dBaseSprite.Anchor anchor) {
        DestroyBgFrame();

        if (texture != null) {
            this.CollectionSize.AssignFrom(size);
            this.SourceTexture = texture;
            this.Anchor = anchor;
            GameObject collectionObject = new GameObject("_Bg" + texture.name);
            collectionObject.transform.localPosition = Vector3.zero;
            collectionObject.transform.localRotation = Quaternion.identity;
            collectionObject.transform.localScale = Vector3.one;
            // The DontSaveInEditor flag keeps the generated holder out of saved scenes.
            collectionObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInEditor | UnnamedFlag;
            Vector2 anchorOffset = SpriteGeometryBuilder.GetAnchorOffset(anchor, texture.width, texture.height);

            Rect[] regions = new Rect[] {new Rect(1864f, 117f, texture.width, texture.height)};
            this.spriteCollection = SpriteCollectionBuilder.CreateFromTexture(collectionObject, texture, size, new Vector2(texture.width, texture.height), new string[] {"ui_nodeTrade"}, regions, null, new Vector2[] {anchorOffset}, new bool[1]);

            string collectionName = "audio/snd/" + texture.name;
            this.spriteCollection.defaultPlatformName = collectionName;
            this.spriteCollection.spriteDefinitions[0].material.name = collectionName;
            // The ~ inverts the mask, so the material receives every HideFlags bit except the five
            // listed.
            this.spriteCollection.spriteDefinitions[0].material.hideFlags = ~(HideFlags.HideInHierarchy | HideFlags.NotEditable | HideFlags.DontSaveInBuild | HideFlags.DontUnloadUnusedAsset | UnnamedFlag);
            // Uses the GetOrAdd variant, which adds a tk2dSprite if the GameObject has no sprite
            // component yet.
            this.GetOrAddSpriteUnnamed().SetSprite(spriteCollection, 0);
        }

    }

    public bool IsCollectionBuilt() {
        return spriteCollection != null;
    }

    void ReleaseSpriteObject() {
        if (spriteCollection != null) {

            if (spriteCollection.spriteDefinitions[0].material != null) {
                DestroyImmediate(spriteCollection.spriteDefinitions[0].material);
            }
            DestroyImmediate(spriteCollection.gameObject);
            spriteCollection = null;
        }
    }

    void ReleaseAndClearMaterial2() {
        DestroySpriteObjects2();
        Renderer spriteRenderer = GetComponent<Renderer>();
        if (spriteRenderer!=null) {
            spriteRenderer.material = null;
        }
    }

    void RebuildSprite3() {
        CreateCfgErrorSprite(CollectionSize, SourceTexture, Anchor);
    }

    /// <summary>
    /// Clears any previous collection before building, so only one generated collection exists at a
    /// time.
    /// </summary>
    public void CreateBossSprite(tk2dSpriteCollectionSize size, Texture texture, tk2dBaseSprite.Anchor anchor) {
        DestroySpriteObjects3();

        if (texture != null) {
            this.CollectionSize.CopyValuesFrom(size);
            this.SourceTexture = texture;
            this.Anchor = anchor;
            GameObject collectionObject = new GameObject("boss" + texture.name);
            collectionObject.transform.localPosition = Vector3.zero;
            collectionObject.transform.localRotation = Quaternion.identity;
            collectionObject.transform.localScale = Vector3.one;
            // Unlike the other holders, this one is not hidden in the hierarchy. It is only
            // excluded from editor saves and from unloading of unused assets.
            collectionObject.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontUnloadUnusedAsset | UnnamedFlag;
            Vector2 anchorOffset = SpriteGeometryBuilder.GetAnchorOffset(anchor, texture.width, texture.height);

            Rect[] regions = new Rect[1];
            regions[0] = new Rect(202f, 1727f, texture.width, texture.height);
            this.spriteCollection = SpriteCollectionBuilder.CreateFromTexture(collectionObject, texture, size, new Vector2(texture.width, texture.height), new string[] {"tex/items/"}, regions, null, new Vector2[] {anchorOffset}, new bool[1]);
            string collectionName = "magic_auracast" + texture.name;
            this.spriteCollection.defaultPlatformName = collectionName;
            this.spriteCollection.spriteDefinitions[0].material.name = collectionName;
            // Inverted mask: the material gets every HideFlags bit except NotEditable and
            // UnnamedFlag.
            this.spriteCollection.spriteDefinitions[0].material.hideFlags = ~(HideFlags.NotEditable | UnnamedFlag);
            this.GetOrAddSpriteChecked().SetSprite(spriteCollection, 0);
        }

    }

}
