/*
 * Lazily builds a material from the serialized shader on a camera, running in edit mode too, and
 * frees it when the component is destroyed. An absent or unsupported shader yields null, so each
 * later access retries.
 */
namespace CommonCode {
using UnityEngine;

// <summary>
// Screen Effect
// </summary>
[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class ScreenEffect : MonoBehaviour, IBehaviour {
    #region Variables

    [SerializeField] protected Shader _shader;
    protected Material _material;

    #endregion Variables


    #region Methods

    #region Properties

    public Material material {
        get {
            if( _material == null ) _material = CreateMaterial( _shader );

            return _material;
        }
    }

    #endregion Properties

    // <summary>
    // Called when need to create the material used by this effect.
    // </summary>
    protected Material CreateMaterial( Shader shader ) {
        if( shader == null )
            return null;

        if( !shader.isSupported )
            return null;

        // DontSave keeps Unity from saving or unloading the material, so OnDestroy must free it.
        return new Material( shader ) {
                hideFlags = HideFlags.DontSave
            };
    }

    protected void OnDestroy() {
        if( _material != null ) {
            // Immediate destruction also works in edit mode, where Destroy is not allowed.
            DestroyImmediate( _material );
        }
    }

    #endregion Methods
}
}
