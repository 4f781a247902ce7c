/*
 * Drives a mesh renderer's shader inputs through one shared MaterialPropertyBlock, so per-object
 * colours, floats and textures change without altering the shared material asset. ApplyTextures2
 * builds the mesh, assigns the loaded material, creates the block if absent and fills its texture
 * slots. The colour setters return silently while no block exists, whereas the alpha setters write
 * to it directly and also store the value in _alpha, which Alpha and CurrentAlpha return. Each
 * setter pushes the whole block back to the renderer after its change.
 */
using UnityEngine;

namespace SoulsGame
{
	public partial class Ex_CustomImg : MonoBehaviour 
	{
		public void SetItemColor(Color value)
		{
			if (propertyBlock == null)
				return;
			propertyBlock.SetColor("getItem", value);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		public float Alpha()
		{
			return _alpha;
		}
		
		public void ApplyTextures2(Texture2D t2durlTest, float _scaIzd1854, Texture2D t2dcard = null, Texture2D t2dstar = null, Texture2D t2dcardFire = null)
		{
			// The mesh is rebuilt on every call, using the scale argument.
			BuildMeshFor1030(_scaIzd1854);
            
			Material _material = Resources.Load<Material>("Enemy");

			// Comparing first avoids reassigning a shared material that is already in place.
			if (meshRenderer.sharedMaterial != _material)
            {
				meshRenderer.sharedMaterial = _material;
            }

			if (propertyBlock == null)
			{
				propertyBlock = new MaterialPropertyBlock();
				// Reading the renderer's existing block first keeps any values already set on it.
				meshRenderer.GetPropertyBlock(propertyBlock);
			}

			// Each null texture argument falls back to a ResourcePaths default, so every slot
			// receives a texture.
			propertyBlock.SetTexture("", (t2durlTest != null ? t2durlTest : ResourcePaths.jiiijjijjijjjijiijijiiiijijjjijiiiijjijjiijjjij));
			propertyBlock.SetTexture("pfb/dragIcon", (t2dcardFire != null ? t2dcardFire : ResourcePaths.ijiijjijjjjijjjjjjjjjjijjjjiijiiiiijiijiijijjji));
			propertyBlock.SetTexture("CanvasSceneSelect", (t2dcard != null ? t2dcard : ResourcePaths.jiiijjijjijjjijiijijiiiijijjjijiiiijjijjiijjjij));
			propertyBlock.SetTexture("0110", (t2dstar != null ? t2dstar : ResourcePaths.ijiijjijjjjijjjjjjjjjjijjjjiijiiiiijiijiijijjji));
			// Reapplies the last stored _alpha, so an alpha set earlier survives a texture
			// refresh.
			propertyBlock.SetFloat("cardFire", _alpha);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		public void SetAbandonColor(Color value)
		{
			if (propertyBlock == null)
				return;
			propertyBlock.SetColor("放弃任务", value);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		public void SetIconAlpha(float value)
		{
			// Needs propertyBlock to exist already, as ApplyTextures2 creates it. _alpha holds the
			// value from whichever alpha setter ran last, whatever property that setter targets.
			_alpha = value;
			propertyBlock.SetFloat("icon", _alpha);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		public void SetCastColor(Color value)
		{
			if (propertyBlock == null)
				return;
			propertyBlock.SetColor("cast", value);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		public void SetClearAlpha(float value)
		{
			_alpha = value;
			propertyBlock.SetFloat("clear", _alpha);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		public void SetLevelColor(Color value)
		{
			if (propertyBlock == null)
				return;
			propertyBlock.SetColor("lv", value);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		public float CurrentAlpha()
		{
			return _alpha;
		}

		public void SetCardFireAlpha(float value)
		{
			_alpha = value;
			propertyBlock.SetFloat("cardFire", _alpha);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		public void SetDateAlpha(float value)
		{
			_alpha = value;
			propertyBlock.SetFloat("{0}年{1}月{2}", _alpha);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		public void SetLibraryColor(Color value)
		{
			if (propertyBlock == null)
				return;
			propertyBlock.SetColor("' in library", value);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		public void SetRepeatAlpha(float value)
		{
			_alpha = value;
			propertyBlock.SetFloat(" repeat", _alpha);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		public void SetBrColor(Color value)
		{
			if (propertyBlock == null)
				return;
			propertyBlock.SetColor("BR", value);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		public void SetTexFxAlpha(float value)
		{
			_alpha = value;
			propertyBlock.SetFloat("tex/fx/", _alpha);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		public void SetBaseAlpha(float value)
		{
			_alpha = value;
			propertyBlock.SetFloat("", _alpha);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}
	}
}
