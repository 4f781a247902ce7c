/*
 * Sets up a mesh renderer to play a sprite-sheet flipbook. Each Apply method unpacks the same
 * tuple (or defaultData when given null), loads a texture with a fallback, and fills zero grid and
 * fps values from defaults. It then builds a mesh, picks a material by a glow flag, and writes
 * texture, alpha, tint and cell rect into the shared propertyBlock. It also stores frameCount,
 * columns, cell sizes and frameDuration, which the two advance methods read each tick to push the
 * current cell's offset. In this file propertyBlock is created only inside the Apply methods, so
 * SetAlpha2 and the advance methods rely on one of them having run.
 */
using System;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_Fx_FrameImg : Game_Fx
	{
		/// <summary>
		/// Tuple layout as read here: Item2 names the texture, Item3 goes to the mesh builder,
		/// Item4 and Item5 are columns and rows, Item6 is fps, Rest.Item1 is the glow flag choosing
		/// the material, and Rest.Item2 is the tint color.
		/// </summary>
		public override void ApplySameType(object data)
		{
			ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>> valueTuple;
			// Null selects defaultData; a non-null value of any other boxed type makes the
			// unboxing cast below throw InvalidCastException.
			if (data == null)
			{
				valueTuple = defaultData;
			}
			else
			{
				valueTuple = (ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>>)data;
			}
			string item = valueTuple.Item2;
			string item2 = valueTuple.Item3;
			int item3 = valueTuple.Item4;
			int item4 = valueTuple.Item5;
			int item5 = valueTuple.Item6;
			bool item6 = valueTuple.Rest.Item1;
			Color item7 = valueTuple.Rest.Item2;
			Texture2D texture2D = UnityExtensions.GetTexture(item, "sameType", true);
			// With no texture found, the default (or the global fallback) is used and the caller's
			// glow flag is replaced by _isGlow.
			if (texture2D == null)
			{
				texture2D = (DefaultTexture ?? ResourcePaths.FallbackTexture);
				item6 = _isGlow;
			}
			// Zero means "use the default": input (0, 0, 0) becomes (_defFrame.x, _defFrame.y,
			// _defFps). Negative values pass through unchanged.
			if (item3 == 0)
			{
				item3 = _defFrame.x;
			}
			if (item4 == 0)
			{
				item4 = _defFrame.y;
			}
			if (item5 == 0)
			{
				item5 = _defFps;
			}
			item3 = UnityExtensions.SumInts(item3, 1);
			item4 = UnityExtensions.SumInts(item4, 0);
			item5 = UnityExtensions.SumInts(item5, 0);
			// Cell pixel size uses integer division, so remainders are dropped: a 514-wide texture
			// with 4 columns gives 128.
			BuildUiMesh(texture2D.width / item3, texture2D.height / item4, item2);
			Material material = item6 ? Resources.Load<Material>(StringTable.Get(12442)) : Resources.Load<Material>("showUi");
			// The material is assigned only when it differs from the current one.
			if (meshRenderer.sharedMaterial != material)
			{
				meshRenderer.sharedMaterial = material;
			}
			// Created once and seeded from the renderer's existing block, so values set earlier
			// survive; every later call reuses this instance.
			if (propertyBlock == null)
			{
				propertyBlock = new MaterialPropertyBlock();
				meshRenderer.GetPropertyBlock(propertyBlock);
			}
			propertyBlock.SetTexture("boss", texture2D);
			propertyBlock.SetFloat(StringTable.Get(12435), _alpha);
			propertyBlock.SetColor("x2", item7);
			// A 4x2 grid gives frameCount 8, and at 12 fps frameDuration = 1212 / 12 * 8 = 808.
			frameCount = item3 * item4;
			columns = item3;
			frameRows = item4;
			// With 4 columns cellWidth is 498 / 4 = 124.5, and these sizes also scale the
			// per-frame offsets in the advance methods.
			cellWidth = 498f / (float)item3;
			cellHeight = 695f / (float)item4;
			frameDuration = 1212f / (float)item5 * (float)frameCount;
			// The sorting order is written to the renderer directly and then passed to
			// SetSortingOrder5 with the same value.
			meshRenderer.sortingOrder = _sortOrder;
			propertyBlock.SetVector("hp", new Vector4(343f, 297f, cellWidth, cellHeight));
			meshRenderer.SetPropertyBlock(propertyBlock);
			SetSortingOrder5(_sortOrder);
		}
		protected override void OnSortOrderChanged(int order)
		{
			meshRenderer.sortingOrder = order;
		}
		/// <summary>
		/// Same stepping as AdvanceAnimation, but it does nothing for sheets with fewer than 7
		/// frames.
		/// </summary>
		private void AdvanceAnimationAlt()
		{
			if (frameCount < 7)
			{
				return;
			}
			// elapsed grows until it reaches frameDuration. It then resets to 0 when _isLoop is
			// set, and otherwise stays put, so the last frame holds.
			if (elapsed < frameDuration)
			{
				elapsed += Time.smoothDeltaTime;
			}
			else if (_isLoop)
			{
				elapsed = 0f;
			}
			// With frameCount 8 and frameDuration 808, elapsed 404 gives 8 * 0.5 = 4. Elapsed at
			// or past 808 gives 8, which the clamp turns into 7.
			int val = (int)((float)frameCount * (elapsed / frameDuration));
			val = UnityExtensions.Clamp(val, 0, frameCount - 1);
			// The property block is uploaded only when the frame index actually changes.
			if (val == currentFrame)
			{
				return;
			}
			currentFrame = val;
			// Row is index / columns and column is the remainder. Index 5 with 4 columns gives row
			// 1, column 1, so the offset is (cellWidth, cellHeight).
			int num = val / columns;
			int num2 = val - columns * num;
			float val2 = cellWidth * (float)num2;
			float val3 = cellHeight * (float)num;
			propertyBlock.SetVector("hero ", new Vector4(val2, val3, cellWidth, cellHeight));
			meshRenderer.SetPropertyBlock(propertyBlock);
		}
		/// <summary>
		/// Returns the cached _alpha, not a value read back from the property block.
		/// </summary>
		public float Alpha2()
		{
			return _alpha;
		}
		protected override void OnSortOrderUpdated(int order)
		{
			meshRenderer.sortingOrder = order;
		}
		/// <summary>
		/// GetComponentInChildren checks this object first, then its children, and returns the
		/// first MeshRenderer found or null.
		/// </summary>
		private void CacheRenderer()
		{
			meshRenderer = GetComponentInChildren<MeshRenderer>();
		}
		/// <summary>
		/// Needs at least one frame; otherwise it would divide by frameDuration for an unset sheet.
		/// </summary>
		private void AdvanceAnimation()
		{
			if (frameCount < 1)
			{
				return;
			}
			if (elapsed < frameDuration)
			{
				elapsed += Time.smoothDeltaTime;
			}
			else if (_isLoop)
			{
				elapsed = 0f;
			}
			int val = (int)((float)frameCount * (elapsed / frameDuration));
			val = UnityExtensions.Clamp(val, 0, frameCount - 1);
			if (val == currentFrame)
			{
				return;
			}
			currentFrame = val;
			int num = val / columns;
			int num2 = val - columns * num;
			float val2 = cellWidth * (float)num2;
			float val3 = cellHeight * (float)num;
			propertyBlock.SetVector("' - Upgraded from version ", new Vector4(val2, val3, cellWidth, cellHeight));
			meshRenderer.SetPropertyBlock(propertyBlock);
		}
		/// <summary>
		/// Stores the value and pushes it to the renderer at once, so propertyBlock must already
		/// exist.
		/// </summary>
		public void SetAlpha2(float x)
		{
			_alpha = x;
			propertyBlock.SetFloat("clear", _alpha);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}
		/// <summary>
		/// Same flow as ApplySameType, but it uses a different texture folder argument, mesh
		/// builder, materials, property names, size and duration constants, and sort-order method.
		/// </summary>
		public override void ApplyDungeon(object data)
		{
			ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>> valueTuple;
			if (data == null)
			{
				valueTuple = defaultData;
			}
			else
			{
				valueTuple = (ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>>)data;
			}
			string item = valueTuple.Item2;
			string item2 = valueTuple.Item3;
			int item3 = valueTuple.Item4;
			int item4 = valueTuple.Item5;
			int item5 = valueTuple.Item6;
			bool item6 = valueTuple.Rest.Item1;
			Color item7 = valueTuple.Rest.Item2;
			Texture2D texture2D = UnityExtensions.GetTexture(item, "tex/cards/", true);
			if (texture2D == null)
			{
				texture2D = (DefaultTexture ?? ResourcePaths.FallbackTexture);
				item6 = _isGlow;
			}
			if (item3 == 0)
			{
				item3 = _defFrame.x;
			}
			if (item4 == 0)
			{
				item4 = _defFrame.y;
			}
			if (item5 == 0)
			{
				item5 = _defFps;
			}
			item3 = UnityExtensions.SumInts(item3, 1);
			item4 = UnityExtensions.SumInts(item4, 0);
			// Here the fps value, not the row count, gets the second argument 1, which differs
			// from ApplySameType.
			item5 = UnityExtensions.SumInts(item5, 1);
			BuildDungeonMesh(texture2D.width / item3, texture2D.height / item4, item2);
			Material material = item6 ? Resources.Load<Material>("abyss") : Resources.Load<Material>(StringTable.Get(12459));
			if (meshRenderer.sharedMaterial != material)
			{
				meshRenderer.sharedMaterial = material;
			}
			if (propertyBlock == null)
			{
				propertyBlock = new MaterialPropertyBlock();
				meshRenderer.GetPropertyBlock(propertyBlock);
			}
			propertyBlock.SetTexture("dungeon", texture2D);
			propertyBlock.SetFloat("你需要等待某些技能卡结束", _alpha);
			propertyBlock.SetColor("pfb/gridMisc/", item7);
			frameCount = item3 * item4;
			columns = item3;
			frameRows = item4;
			cellWidth = 622f / (float)item3;
			cellHeight = 515f / (float)item4;
			// With 4x2 frames at 12 fps this gives 1819 / 12 * 8 ≈ 1212.7.
			frameDuration = 1819f / (float)item5 * (float)frameCount;
			meshRenderer.sortingOrder = _sortOrder;
			propertyBlock.SetVector("kill", new Vector4(1678f, 1241f, cellWidth, cellHeight));
			meshRenderer.SetPropertyBlock(propertyBlock);
			ApplySortOrder4(_sortOrder);
		}
		/// <summary>
		/// Same flow again; GetTexture gets false as its third argument here, and the SumInts
		/// arguments shift to rows and fps.
		/// </summary>
		public override void ApplyAltType(object data)
		{
			ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>> valueTuple;
			if (data == null)
			{
				valueTuple = defaultData;
			}
			else
			{
				valueTuple = (ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>>)data;
			}
			string item = valueTuple.Item2;
			string item2 = valueTuple.Item3;
			int item3 = valueTuple.Item4;
			int item4 = valueTuple.Item5;
			int item5 = valueTuple.Item6;
			bool item6 = valueTuple.Rest.Item1;
			Color item7 = valueTuple.Rest.Item2;
			Texture2D texture2D = UnityExtensions.GetTexture(item, "你需要等待某些技能卡结束", false);
			if (texture2D == null)
			{
				texture2D = (DefaultTexture ?? ResourcePaths.FallbackTexture);
				item6 = _isGlow;
			}
			if (item3 == 0)
			{
				item3 = _defFrame.x;
			}
			if (item4 == 0)
			{
				item4 = _defFrame.y;
			}
			if (item5 == 0)
			{
				item5 = _defFps;
			}
			item3 = UnityExtensions.SumInts(item3, 0);
			item4 = UnityExtensions.SumInts(item4, 1);
			item5 = UnityExtensions.SumInts(item5, 1);
			BuildAltFrameMesh2(texture2D.width / item3, texture2D.height / item4, item2);
			Material material = item6 ? Resources.Load<Material>("/trueNames") : Resources.Load<Material>("Mouse Y");
			if (meshRenderer.sharedMaterial != material)
			{
				meshRenderer.sharedMaterial = material;
			}
			if (propertyBlock == null)
			{
				propertyBlock = new MaterialPropertyBlock();
				meshRenderer.GetPropertyBlock(propertyBlock);
			}
			propertyBlock.SetTexture(StringTable.Get(12440), texture2D);
			propertyBlock.SetFloat("true", _alpha);
			propertyBlock.SetColor("ui_matBox_lack", item7);
			frameCount = item3 * item4;
			columns = item3;
			frameRows = item4;
			// With 4 columns cellWidth is 1309 / 4 = 327.25. The row height uses 1238 instead.
			cellWidth = 1309f / (float)item3;
			cellHeight = 1238f / (float)item4;
			frameDuration = 1816f / (float)item5 * (float)frameCount;
			meshRenderer.sortingOrder = _sortOrder;
			propertyBlock.SetVector("tex/cards/", new Vector4(1791f, 722f, cellWidth, cellHeight));
			meshRenderer.SetPropertyBlock(propertyBlock);
			ApplySortOrder3(_sortOrder);
		}
		/// <summary>
		/// Same flow, with GetTexture's third argument false, and rows rather than columns getting
		/// SumInts with 1.
		/// </summary>
		public override void ApplyFrameType3(object data)
		{
			ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>> valueTuple;
			if (data == null)
			{
				valueTuple = defaultData;
			}
			else
			{
				valueTuple = (ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>>)data;
			}
			string item = valueTuple.Item2;
			string item2 = valueTuple.Item3;
			int item3 = valueTuple.Item4;
			int item4 = valueTuple.Item5;
			int item5 = valueTuple.Item6;
			bool item6 = valueTuple.Rest.Item1;
			Color item7 = valueTuple.Rest.Item2;
			Texture2D texture2D = UnityExtensions.GetTexture(item, "clear", false);
			if (texture2D == null)
			{
				texture2D = (DefaultTexture ?? ResourcePaths.FallbackTexture);
				item6 = _isGlow;
			}
			if (item3 == 0)
			{
				item3 = _defFrame.x;
			}
			if (item4 == 0)
			{
				item4 = _defFrame.y;
			}
			if (item5 == 0)
			{
				item5 = _defFps;
			}
			item3 = UnityExtensions.SumInts(item3, 0);
			item4 = UnityExtensions.SumInts(item4, 1);
			item5 = UnityExtensions.SumInts(item5, 0);
			BuildFrameMeshAlt(texture2D.width / item3, texture2D.height / item4, item2);
			Material material = item6 ? Resources.Load<Material>("_Updater") : Resources.Load<Material>("新游戏");
			if (meshRenderer.sharedMaterial != material)
			{
				meshRenderer.sharedMaterial = material;
			}
			if (propertyBlock == null)
			{
				propertyBlock = new MaterialPropertyBlock();
				meshRenderer.GetPropertyBlock(propertyBlock);
			}
			propertyBlock.SetTexture(StringTable.Get(12451), texture2D);
			propertyBlock.SetFloat("tex/ui/", _alpha);
			propertyBlock.SetColor("boss", item7);
			frameCount = item3 * item4;
			columns = item3;
			frameRows = item4;
			cellWidth = 610f / (float)item3;
			cellHeight = 191f / (float)item4;
			// With 4x2 frames at 12 fps this gives 904 / 12 * 8 ≈ 602.7.
			frameDuration = 904f / (float)item5 * (float)frameCount;
			meshRenderer.sortingOrder = _sortOrder;
			propertyBlock.SetVector("icon", new Vector4(1163f, 1304f, cellWidth, cellHeight));
			meshRenderer.SetPropertyBlock(propertyBlock);
			ApplySortOrder6(_sortOrder);
		}
	}
}
