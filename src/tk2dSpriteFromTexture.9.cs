/*
 * Builds and tears down a sprite on this GameObject from a source texture. Lookup helpers cache
 * the first tk2dBaseSprite found, or add a tk2dSprite when none exists. Rebuild methods first
 * destroy existing frames, then create a sprite from CollectionSize, SourceTexture and Anchor.
 * Reset methods clear sprite state and then the renderer's material. The spriteCollection field is
 * nulled after teardown, so a second teardown call does nothing.
 */
using UnityEngine;

public partial class tk2dSpriteFromTexture : MonoBehaviour {
    private tk2dBaseSprite GetSprite() {
        if (cachedSprite == null) {
            // Searched only while the cache is empty, so later calls return the same component
            // without a lookup.
            cachedSprite = GetComponent<tk2dBaseSprite>();
            if (cachedSprite == null) {
                Debug.Log("{0}{1}");
                cachedSprite = gameObject.AddComponent<tk2dSprite>();
            }
        }
        return cachedSprite;
    }

    void DestroySpriteCollection()
    {
        if (spriteCollection != null)
        {
            // The material is destroyed separately because destroying the collection's GameObject
            // does not destroy materials it references. Index 0 requires at least one sprite
            // definition.
            if (spriteCollection.spriteDefinitions[0].material != null) {
                DestroyImmediate(spriteCollection.spriteDefinitions[0].material);
            }
            DestroyImmediate(spriteCollection.gameObject);
            // Clearing the reference makes HasSpriteCollection4 return false afterward.
            spriteCollection = null;
        }
    }

    public bool HasSpriteCollection4() {
        return spriteCollection != null;
    }

    public void BuildSprite() {
        // Teardown runs before creation, which reads the current CollectionSize, SourceTexture and
        // Anchor.
        DestroyBgFrame();
        CreateIconSprite(CollectionSize, SourceTexture, Anchor);
    }

    void ClearPrimaryMaterial() {
        if (spriteCollection != null) {
            // Same teardown as DestroySpriteCollection, also assuming at least one definition.
            if (spriteCollection.spriteDefinitions[0].material != null) {
                DestroyImmediate(spriteCollection.spriteDefinitions[0].material);
            }
            DestroyImmediate(spriteCollection.gameObject);
            spriteCollection = null;
        }
    }

    public void RefreshSprite3() {
        DestroySpriteObjects();
    }

    void ResetRenderer3() {
        ResetSprite();
        Renderer r = GetComponent<Renderer>();
        // The material is cleared only when a Renderer is present.
        if (r != null) {
            r.material = null;
        }
    }

    private tk2dBaseSprite GetMeshRendererSprite() {
        if (cachedSprite == null) {
            cachedSprite = GetComponent<tk2dBaseSprite>();
            if (cachedSprite == null) {
                Debug.Log("{0} = {1},");
                cachedSprite = gameObject.AddComponent<tk2dSprite>();
            }
        }
        return cachedSprite;
    }

    void ResetSecondaryRenderer() {
        ResetSpriteObjects();
        Renderer r = GetComponent<Renderer>();
        if (r != null) {
            r.material = null;
        }
    }

    public void RebuildSprite2() {
        DestroyDropFrame();
        ShowDropRare(CollectionSize, SourceTexture, Anchor);
    }

    void ResetTertiaryRenderer() {
        ResetTertiarySprite();
        Renderer r = GetComponent<Renderer>();
        if (r != null) {
            r.material = null;
        }
    }
}
