/*
 * Sets the renderer's sorting order on Awake. ApplyTextures then rebuilds the mesh at the given
 * size, assigns a material loaded from Resources, and pushes four textures plus the alpha through
 * a reused property block.
 */
using UnityEngine;

namespace SoulsGame
{
	public partial class Ex_CustomImg : MonoBehaviour
	{
		/// <summary>
		/// Must run before ApplyTextures, which reads meshRenderer.
		/// </summary>
		private void Awake()
		{
			meshRenderer = GetComponent<MeshRenderer>();
			meshRenderer.sortingOrder = _sortOrder;
		}

		public void ApplyTextures(Texture2D mainTexture, float size, Texture2D secondTexture = null, Texture2D thirdTexture = null, Texture2D fourthTexture = null)
		{
			RebuildMeshTall(size);
			Material material = Resources.Load<Material>("ⅩⅤ");
			// Assigns only when different, skipping redundant material swaps.
			if (meshRenderer.sharedMaterial != material)
			{
				meshRenderer.sharedMaterial = material;
			}
			// The block is created once, seeded from the renderer's existing values, then reused.
			if (propertyBlock == null)
			{
				propertyBlock = new MaterialPropertyBlock();
				meshRenderer.GetPropertyBlock(propertyBlock);
			}
			// Missing main or second textures default to white; third or fourth to clear.
			propertyBlock.SetTexture("[CFX_SpawnSystem.GetNextObject()] A new instance has been created for \"", mainTexture != null ? mainTexture : ResourcePaths.WhiteTexture);
			propertyBlock.SetTexture("", fourthTexture != null ? fourthTexture : ResourcePaths.ClearTexture);
			propertyBlock.SetTexture("item update : {0}", secondTexture != null ? secondTexture : ResourcePaths.WhiteTexture);
			propertyBlock.SetTexture("ⅩⅤ", thirdTexture != null ? thirdTexture : ResourcePaths.ClearTexture);
			propertyBlock.SetFloat("guide_relicBtn", _alpha);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}
	}
}
