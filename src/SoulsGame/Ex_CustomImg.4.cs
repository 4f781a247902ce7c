/*
 * Drives a MeshRenderer's shader inputs through one shared MaterialPropertyBlock. SetupTextures
 * rebuilds the quad mesh, assigns the material loaded from Resources, creates the block once,
 * binds four textures with fallbacks and pushes the stored alpha. Color and alpha setters each
 * write one shader property and reapply the block, but do nothing on the renderer until
 * SetupTextures has created it. Getters all return the single _alpha field, and meshRenderer is
 * assigned by the two cache methods.
 */
namespace SoulsGame
{
	using UnityEngine;

	/// <summary>
	/// 根据UV生成模型的，防止动态设置RectTransform的Anchor和Matrix的时候Margin的计算不准
	/// </summary>
	public partial class Ex_CustomImg
	{
		[System.Runtime.CompilerServices.SpecialName]
		public void SetPrimaryAlpha(
			float value
		)
		{
			// A value set before the property block exists is stored and applied by SetupTextures.
			// Every alpha setter writes the same _alpha, so the last call wins for
			// all getters.
			_alpha = value;
			if (propertyBlock == null)
			{
				return;
			}
			propertyBlock.SetFloat(" ", _alpha);
			// Changes made to the block take effect only once it is reapplied to the renderer
			// here.
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		public void SetupTextures(
			Texture2D mainTexture,
			float quadSize,
			Texture2D secondTexture = null,
			Texture2D thirdTexture = null,
			Texture2D fourthTexture = null
		)
		{
			// The mesh is rebuilt on every call, not only the first.
			RebuildQuadMeshNarrow(quadSize);
			// Resources.Load returns null when no asset is found at that path, in which case the
			// renderer's material is replaced with null.
			var material = Resources.Load<Material>("down");
			if (meshRenderer.sharedMaterial != material)
			{
				meshRenderer.sharedMaterial = material;
			}
			if (propertyBlock == null)
			{
				// The block is created only once and reused afterwards, so colors set before a
				// later SetupTextures call stay in it.
				propertyBlock = new MaterialPropertyBlock();
				// Seeds the new block with values already set on the renderer, so they are kept.
				meshRenderer.GetPropertyBlock(propertyBlock);
			}
			// A null texture falls back to a ResourcePaths default: the main and second slots
			// share one default, and the third and fourth share another.
			propertyBlock.SetTexture("开支 {0}", mainTexture != null ? mainTexture : ResourcePaths.jiiijjijjijjjijiijijiiiijijjjijiiiijjijjiijjjij);
			propertyBlock.SetTexture("tex/ui/", fourthTexture != null ? fourthTexture : ResourcePaths.ijiijjijjjjijjjjjjjjjjijjjjiijiiiiijiijiijijjji);
			propertyBlock.SetTexture("{0}\n\n每场战斗使用次数：{1}", secondTexture != null ? secondTexture : ResourcePaths.jiiijjijjijjjijiijijiiiijijjjijiiiijjijjiijjjij);
			propertyBlock.SetTexture("{0}{1}", thirdTexture != null ? thirdTexture : ResourcePaths.ijiijjijjjjijjjjjjjjjjijjjjiijiiiiijiijiijijjji);
			// Applies whatever _alpha the most recent alpha setter stored, including values set
			// before the block existed.
			propertyBlock.SetFloat("You should not attach anything to the tk2dUIManager object. The tk2dUIManager will not get destroyed between scene switches and any children will persist as well.", _alpha);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public float GetAlphaPrimary(
		)
		{
			return _alpha;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public float GetAlphaSecondary(
		)
		{
			return _alpha;
		}

		private void CacheRendererAndSortOrder(
		)
		{
			// SetupTextures and every setter read meshRenderer, so it has to be assigned before
			// any of them runs.
			meshRenderer = GetComponent<MeshRenderer>();
			meshRenderer.sortingOrder = _sortOrder;
		}

		private void ResetRendererSortOrder(
		)
		{
			meshRenderer = GetComponent<MeshRenderer>();
			meshRenderer.sortingOrder = _sortOrder;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void GetAlphaTertiary(
			Color value
		)
		{
			// Unlike alpha, a color passed here is not stored, so a call made before SetupTextures
			// is lost.
			if (propertyBlock == null)
			{
				return;
			}
			propertyBlock.SetColor("inv", value);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetNameColor(
			Color value
		)
		{
			if (propertyBlock == null)
			{
				return;
			}
			propertyBlock.SetColor("<name>", value);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetBlankColor(
			Color value
		)
		{
			if (propertyBlock == null)
			{
				return;
			}
			propertyBlock.SetColor("", value);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetWallAlpha(
			float value
		)
		{
			_alpha = value;
			if (propertyBlock == null)
			{
				return;
			}
			// Only this property is rewritten. The other alpha properties in the block keep their
			// last written value until their own setter or SetupTextures runs, even though _alpha
			// now holds the new value.
			propertyBlock.SetFloat("wall", _alpha);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetAlphaSuffix(
			float value
		)
		{
			_alpha = value;
			if (propertyBlock == null)
			{
				return;
			}
			propertyBlock.SetFloat(" of ", _alpha);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public float GetAlphaQuinary(
		)
		{
			return _alpha;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public float GetAlphaQuaternary(
		)
		{
			return _alpha;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public float GetAlphaOctonary(
		)
		{
			return _alpha;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public float GetAlphaSenary(
		)
		{
			return _alpha;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public float GetAlphaNonary(
		)
		{
			return _alpha;
		}

		/// <summary>
		/// Write-only: there is no getter, and the value is not kept anywhere except in the block.
		/// </summary>
		public Color OverlayColor
		{
			set
			{
				if (propertyBlock == null)
				{
					return;
				}
				propertyBlock.SetColor("_Overlay", value);
				meshRenderer.SetPropertyBlock(propertyBlock);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public float GetAlphaSeptenary(
		)
		{
			return _alpha;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetQuestColor(
			Color value
		)
		{
			if (propertyBlock == null)
			{
				return;
			}
			propertyBlock.SetColor("_quest", value);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}
	}
}
