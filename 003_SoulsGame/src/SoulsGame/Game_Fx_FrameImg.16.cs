using UnityEngine;

namespace SoulsGame {
	public partial class Game_Fx_FrameImg : Game_Fx {
		public float GetAlpha() {
			return _alpha;
		}

		public float GetAlphaCopy() {
			return _alpha;
		}

		void CacheMeshRenderer2() {
			meshRenderer = GetComponentInChildren<MeshRenderer>();
		}

		protected override void ApplySortingOrder(int order) {
			meshRenderer.sortingOrder = order;
		}

		public void SetAlpha5(float value) {
			_alpha = value;
			propertyBlock.SetFloat("_Alpha", _alpha);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		protected override void ApplySortingOrderCopy(int order) {
			meshRenderer.sortingOrder = order;
		}

		public override void Init(object args) {
			var ss = args == null ? defaultData : ((string, string, string, int, int, int, bool, bool, Color))args;
			var text = ss.Item2;
			var text2 = ss.Item3;
			var num = ss.Item4;
			var num2 = ss.Item5;
			var num3 = ss.Item6;
			var flag = ss.Item8;
			var color = ss.Item9;
			Texture2D texture2D = GameUtil.GetTexture(text, "tex/fx/", false);
			if (texture2D == null) {
				texture2D = (DefaultTexture ?? ResourcePaths.DebugTexture);
				// The fallback texture ignores the requested glow flag and uses this component's
				// own glow setting.
				flag = _isGlow;
			}
			if (num == 0) {
				num = _defFrame.x;
			}
			if (num2 == 0) {
				num2 = _defFrame.y;
			}
			if (num3 == 0) {
				num3 = _defFps;
			}
			num = GameUtil.SumInts(num, 1);
			num2 = GameUtil.SumInts(num2, 1);
			num3 = GameUtil.SumInts(num3, 1);
			BuildAnchoredQuad(texture2D.width / num, texture2D.height / num2, text2);
			Material material = flag ? Resources.Load<Material>("Gfx") : Resources.Load<Material>("Fx");
			if (meshRenderer.sharedMaterial != material) {
				meshRenderer.sharedMaterial = material;
			}
			// Created once and seeded from the renderer's current block, so properties already on
			// the renderer are kept.
			if (propertyBlock == null) {
				propertyBlock = new MaterialPropertyBlock();
				meshRenderer.GetPropertyBlock(propertyBlock);
			}
			propertyBlock.SetTexture("_MainTex", texture2D);
			propertyBlock.SetFloat("_Alpha", _alpha);
			propertyBlock.SetColor("_Color", color);
			frameCount = num * num2;
			columns = num;
			frameRows = num2;
			cellWidth = 1f / num;
			cellHeight = 1f / num2;
			// Duration of one full pass over the sheet. For example, 8 frames at 8 fps gives 1
			// second.
			frameDuration = 1f / num3 * frameCount;
			meshRenderer.sortingOrder = _sortOrder;
			propertyBlock.SetVector("_UvOff", new Vector4(0f, 0f, cellWidth, cellHeight));
			meshRenderer.SetPropertyBlock(propertyBlock);
			SetSortingOrder2(_sortOrder);
		}

		void UpdateFrame() {
			if (frameCount < 2) {
				return;
			}
			// Without looping, elapsed stays at or past the duration, so the clamp below holds the
			// last frame.
			if (elapsed < frameDuration) {
				elapsed += Time.smoothDeltaTime;
			} else if (_isLoop) {
				elapsed = 0f;
			}
			// Elapsed can reach or exceed the duration, so the index needs clamping.
			int num = (int)(frameCount * (elapsed / frameDuration));
			num = GameUtil.Clamp(num, 0, frameCount - 1);
			if (num == currentFrame) {
				return;
			}
			currentFrame = num;
			// Frames run left to right, then row by row. For example, with 4 columns, frame 6 is
			// row 1, column 2.
			int num2 = num / columns;
			int num3 = num - columns * num2;
			float num4 = cellWidth * num3;
			float num5 = cellHeight * num2;
			propertyBlock.SetVector("_UvOff", new Vector4(num4, num5, cellWidth, cellHeight));
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		public void SetAlphaNoKey(float value) {
			_alpha = value;
			propertyBlock.SetFloat(SlotH3[147], _alpha);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}
	}
}
