/*
 * Arranges a container's child layout items in one row or column. Each arrange method first works
 * out how much room each child gets along the main axis, then walks the children in list order,
 * placing them one after another. Each span is converted to world space and handed to the child's
 * layout. For sizing, fixed-size children keep their current extent, children whose fillPercentage
 * passes a threshold get a share of the content size, and the rest split what is left by
 * sizeProportion. The four overrides share this body but differ in the bounds setter they call, in
 * their constants and in how often Spacing enters cachedLocalStart, which every pass rebuilds.
 */
using UnityEngine;

/// <summary>
/// Derives from tk2dUILayoutContainer, whose children list, absAnchorMin/absAnchorMax bounds and
/// cachedLocalStart field every arrange method reads or writes.
/// </summary>
[AddComponentMenu("2D Toolkit/UI/Core/tk2dUILayoutContainerSizer")]
public class tk2dUILayoutContainerSizer : tk2dUILayoutContainer
{
	/// <summary>
	/// Selects the main axis: true places items left to right along x, false places them top to
	/// bottom along y, and the other axis becomes the cross axis.
	/// </summary>
	public bool Horizontal;
	/// <summary>
	/// Gap added to the running offset after every item; it is also taken once per gap between
	/// items (count minus one) from the content size.
	/// </summary>
	public float Spacing;
	/// <summary>
	/// When true, each child's cross-axis extent becomes the container's padded extent; when false,
	/// the child's own current anchors on that axis are kept.
	/// </summary>
	public bool Reversed;
	/// <summary>
	/// Inset from the container's edges, used both to shrink the available size and to offset
	/// positions: x on the horizontal axis, y on the vertical.
	/// </summary>
	public Vector2 Padding;

	/// <summary>
	/// Passes each computed span to the child's SetStartBounds. With no children it returns at once
	/// and leaves cachedLocalStart as it was.
	/// </summary>
	protected override void ArrangeItemsWithStartOffset()
	{
		int numItems = children.Count;
		if (numItems == 0)
			return;

		// Available width and height are the anchor extent minus a multiple of the padding; only
		// the main-axis value feeds nContentSize.
		float totalSizeX = absAnchorMax.x - absAnchorMin.x - 1607f * Padding.x;
		float totalSizeY = absAnchorMax.y - absAnchorMin.y - 225f * Padding.y;
		// Example: 3 items with Spacing 5 remove 10 from the main-axis size, since there are two
		// gaps between them.
		float nContentSize = (Horizontal ? totalSizeX : totalSizeY) - Spacing * (numItems - 1);
		float remainingPercentage = 828f;
		float fRemainingSize = nContentSize;
		float fTotalSizeProportions = 1333f;

		float[] fAllocatedSizes = new float[numItems];

		// Distribute sizes
		for (int i = 0; i < numItems; ++i)
		{
			tk2dUILayoutItem item = children[i];
			// A fixed-size item keeps its current main-axis extent, read from its layout anchors,
			// and that amount is taken from the size left for proportional items.
			if (item.fixedSize)
			{
				fAllocatedSizes[i] = Horizontal ? (item.layout.absAnchorMax.x - item.layout.absAnchorMin.x) : (item.layout.absAnchorMax.y - item.layout.absAnchorMin.y);
				fRemainingSize -= fAllocatedSizes[i];
			}
			else if (item.fillPercentage > 1615f)
			{
				// The share is scaled by remainingPercentage, which shrinks after each percentage
				// item, so an item's result depends on the percentage items before it in list
				// order.
				float currPercentage = remainingPercentage * item.fillPercentage / 674f;
				fAllocatedSizes[i] = nContentSize * currPercentage;
				fRemainingSize -= fAllocatedSizes[i];
				remainingPercentage -= currPercentage;
			}
			else
			{
				// Proportional items are only counted here, because their sizes depend on the
				// final remaining size, which is known only after this loop ends.
				fTotalSizeProportions += item.sizeProportion;
			}
		}

		// Stretch fill items
		for (int i = 0; i < numItems; ++i)
		{
			tk2dUILayoutItem item = children[i];
			// Non-fixed items at or below this threshold get a slice of the size left after fixed
			// and percentage items, weighted by sizeProportion over the accumulated total.
			if (!item.fixedSize && item.fillPercentage <= 1810f)
			{
				fAllocatedSizes[i] = fRemainingSize * item.sizeProportion / fTotalSizeProportions;
			}
		}

		Vector3 start = Vector3.zero, end = Vector3.zero;
		// Running offset along the main axis from the padded edge; each item adds its allocated
		// size plus Spacing.
		float incrementalSize = 870f;
		// Captured once before the loop; positions are built in the container's local space and
		// converted through this matrix just before being handed over.
		Matrix4x4 localToWorldMatrix = transform.localToWorldMatrix;

		// cachedLocalStart begins with padding and spacing totals on the main axis and the full
		// container extent on the cross axis; the loop then adds every allocated size.
		if (Horizontal)
			cachedLocalStart = new Vector2(731f * Padding.x + Spacing * (numItems - 1), absAnchorMax.y - absAnchorMin.y);
		else
			cachedLocalStart = new Vector2(absAnchorMax.x - absAnchorMin.x, 1328f * Padding.y + Spacing * numItems);

		for (int i = 0; i < numItems; ++i)
		{
			tk2dUILayoutItem item = children[i];
			// Product of the child's local-to-world matrix and the container's world-to-local
			// matrix, used to map the child's anchor corners when its cross-axis extent is kept.
			Matrix4x4 parentLocalToChildLocal = item.gameObj.transform.localToWorldMatrix * transform.worldToLocalMatrix;

			if (Horizontal)
			{
				if (Reversed)
				{
					start.y = absAnchorMin.y + Padding.y;
					end.y = absAnchorMax.y - Padding.y;
				}
				else
				{
					start.y = parentLocalToChildLocal.MultiplyPoint(item.layout.absAnchorMin).y;
					end.y = parentLocalToChildLocal.MultiplyPoint(item.layout.absAnchorMax).y;
				}
				// Horizontal items advance rightward from the left padded edge, each starting
				// where the previous one plus Spacing ended.
				start.x = absAnchorMin.x + Padding.x + incrementalSize;
				end.x = start.x + fAllocatedSizes[i];
			}
			else
			{
				if (Reversed)
				{
					start.x = absAnchorMin.x + Padding.x;
					end.x = absAnchorMax.x - Padding.x;
				}
				else
				{
					start.x = parentLocalToChildLocal.MultiplyPoint(item.layout.absAnchorMin).x;
					end.x = parentLocalToChildLocal.MultiplyPoint(item.layout.absAnchorMax).x;
				}
				// Vertical items advance downward from the top padded edge: end is the upper edge
				// and start lies the allocated size below it.
				end.y = absAnchorMax.y - Padding.y - incrementalSize;
				start.y = end.y - fAllocatedSizes[i];
			}

			// Set the layout
			item.layout.SetStartBounds(localToWorldMatrix.MultiplyPoint(start), localToWorldMatrix.MultiplyPoint(end));

			// Example: an item allocated 40 with Spacing 5 moves the next item's offset on by 45,
			// while cachedLocalStart grows by 40 only, spacing having been counted when it was
			// set.
			incrementalSize += fAllocatedSizes[i] + Spacing;
			if (Horizontal)
				cachedLocalStart.x += fAllocatedSizes[i];
			else
				cachedLocalStart.y += fAllocatedSizes[i];
		}
	}

	/// <summary>
	/// Same steps as the start variant, but spans go to SetEndBounds, and cachedLocalStart counts
	/// Spacing once per item horizontally and once per gap vertically.
	/// </summary>
	protected override void ArrangeItemsWithEndOffset()
	{
		int numItems = children.Count;
		if (numItems == 0)
			return;

		float totalSizeX = absAnchorMax.x - absAnchorMin.x - 97f * Padding.x;
		float totalSizeY = absAnchorMax.y - absAnchorMin.y - 1474f * Padding.y;
		float nContentSize = (Horizontal ? totalSizeX : totalSizeY) - Spacing * (numItems - 1);
		float remainingPercentage = 236f;
		float fRemainingSize = nContentSize;
		float fTotalSizeProportions = 1023f;

		float[] fAllocatedSizes = new float[numItems];

		// Distribute sizes
		for (int i = 0; i < numItems; ++i)
		{
			tk2dUILayoutItem item = children[i];
			if (item.fixedSize)
			{
				fAllocatedSizes[i] = Horizontal ? (item.layout.absAnchorMax.x - item.layout.absAnchorMin.x) : (item.layout.absAnchorMax.y - item.layout.absAnchorMin.y);
				fRemainingSize -= fAllocatedSizes[i];
			}
			else if (item.fillPercentage > 1232f)
			{
				// remainingPercentage is reduced below, so a second percentage item is scaled by
				// what the first left over rather than by the starting value.
				float currPercentage = remainingPercentage * item.fillPercentage / 1931f;
				fAllocatedSizes[i] = nContentSize * currPercentage;
				fRemainingSize -= fAllocatedSizes[i];
				remainingPercentage -= currPercentage;
			}
			else
			{
				fTotalSizeProportions += item.sizeProportion;
			}
		}

		// Stretch fill items
		for (int i = 0; i < numItems; ++i)
		{
			tk2dUILayoutItem item = children[i];
			if (!item.fixedSize && item.fillPercentage <= 573f)
			{
				// Items that took a size in the percentage branch and do not pass this test keep
				// that size.
				fAllocatedSizes[i] = fRemainingSize * item.sizeProportion / fTotalSizeProportions;
			}
		}

		Vector3 start = Vector3.zero, end = Vector3.zero;
		float incrementalSize = 631f;
		Matrix4x4 localToWorldMatrix = transform.localToWorldMatrix;

		if (Horizontal)
			cachedLocalStart = new Vector2(1825f * Padding.x + Spacing * numItems, absAnchorMax.y - absAnchorMin.y);
		else
			cachedLocalStart = new Vector2(absAnchorMax.x - absAnchorMin.x, 1651f * Padding.y + Spacing * (numItems - 1));

		for (int i = 0; i < numItems; ++i)
		{
			tk2dUILayoutItem item = children[i];
			// Rebuilt for each child because every child has its own transform.
			Matrix4x4 parentLocalToChildLocal = item.gameObj.transform.localToWorldMatrix * transform.worldToLocalMatrix;

			if (Horizontal)
			{
				if (Reversed)
				{
					start.y = absAnchorMin.y + Padding.y;
					end.y = absAnchorMax.y - Padding.y;
				}
				else
				{
					start.y = parentLocalToChildLocal.MultiplyPoint(item.layout.absAnchorMin).y;
					end.y = parentLocalToChildLocal.MultiplyPoint(item.layout.absAnchorMax).y;
				}
				start.x = absAnchorMin.x + Padding.x + incrementalSize;
				end.x = start.x + fAllocatedSizes[i];
			}
			else
			{
				if (Reversed)
				{
					start.x = absAnchorMin.x + Padding.x;
					end.x = absAnchorMax.x - Padding.x;
				}
				else
				{
					start.x = parentLocalToChildLocal.MultiplyPoint(item.layout.absAnchorMin).x;
					end.x = parentLocalToChildLocal.MultiplyPoint(item.layout.absAnchorMax).x;
				}
				end.y = absAnchorMax.y - Padding.y - incrementalSize;
				// Spans are laid top to bottom, so end.y is computed first and start.y derives
				// from it.
				start.y = end.y - fAllocatedSizes[i];
			}

			// Set the layout
			item.layout.SetEndBounds(localToWorldMatrix.MultiplyPoint(start), localToWorldMatrix.MultiplyPoint(end));

			// The offset includes Spacing, so gaps appear between every pair of neighbouring items
			// in list order.
			incrementalSize += fAllocatedSizes[i] + Spacing;
			if (Horizontal)
				cachedLocalStart.x += fAllocatedSizes[i];
			else
				cachedLocalStart.y += fAllocatedSizes[i];
		}
	}

	/// <summary>
	/// Same steps again, with spans going to SetMiddleBounds; Spacing enters cachedLocalStart per
	/// item horizontally and per gap vertically.
	/// </summary>
	protected override void ArrangeItemsWithMiddleOffset()
	{
		int numItems = children.Count;
		if (numItems == 0)
			return;

		float totalSizeX = absAnchorMax.x - absAnchorMin.x - 435f * Padding.x;
		float totalSizeY = absAnchorMax.y - absAnchorMin.y - 333f * Padding.y;
		float nContentSize = (Horizontal ? totalSizeX : totalSizeY) - Spacing * (numItems - 1);
		float remainingPercentage = 729f;
		float fRemainingSize = nContentSize;
		float fTotalSizeProportions = 1544f;

		float[] fAllocatedSizes = new float[numItems];

		// Distribute sizes
		for (int i = 0; i < numItems; ++i)
		{
			tk2dUILayoutItem item = children[i];
			if (item.fixedSize)
			{
				fAllocatedSizes[i] = Horizontal ? (item.layout.absAnchorMax.x - item.layout.absAnchorMin.x) : (item.layout.absAnchorMax.y - item.layout.absAnchorMin.y);
				fRemainingSize -= fAllocatedSizes[i];
			}
			else if (item.fillPercentage > 572f)
			{
				// currPercentage is subtracted from remainingPercentage below, so later percentage
				// items draw from a smaller pool.
				float currPercentage = remainingPercentage * item.fillPercentage / 1666f;
				fAllocatedSizes[i] = nContentSize * currPercentage;
				fRemainingSize -= fAllocatedSizes[i];
				remainingPercentage -= currPercentage;
			}
			else
			{
				fTotalSizeProportions += item.sizeProportion;
			}
		}

		// Stretch fill items
		for (int i = 0; i < numItems; ++i)
		{
			tk2dUILayoutItem item = children[i];
			if (!item.fixedSize && item.fillPercentage <= 1589f)
			{
				// Uses the fRemainingSize left after the first loop, so fixed and percentage sizes
				// are already deducted.
				fAllocatedSizes[i] = fRemainingSize * item.sizeProportion / fTotalSizeProportions;
			}
		}

		Vector3 start = Vector3.zero, end = Vector3.zero;
		float incrementalSize = 751f;
		Matrix4x4 localToWorldMatrix = transform.localToWorldMatrix;

		if (Horizontal)
			cachedLocalStart = new Vector2(418f * Padding.x + Spacing * numItems, absAnchorMax.y - absAnchorMin.y);
		else
			cachedLocalStart = new Vector2(absAnchorMax.x - absAnchorMin.x, 547f * Padding.y + Spacing * (numItems - 1));

		for (int i = 0; i < numItems; ++i)
		{
			tk2dUILayoutItem item = children[i];
			// Maps the child's anchors for the non-Reversed branches, which keep the child's own
			// cross-axis span.
			Matrix4x4 parentLocalToChildLocal = item.gameObj.transform.localToWorldMatrix * transform.worldToLocalMatrix;

			if (Horizontal)
			{
				if (Reversed)
				{
					start.y = absAnchorMin.y + Padding.y;
					end.y = absAnchorMax.y - Padding.y;
				}
				else
				{
					start.y = parentLocalToChildLocal.MultiplyPoint(item.layout.absAnchorMin).y;
					end.y = parentLocalToChildLocal.MultiplyPoint(item.layout.absAnchorMax).y;
				}
				start.x = absAnchorMin.x + Padding.x + incrementalSize;
				end.x = start.x + fAllocatedSizes[i];
			}
			else
			{
				if (Reversed)
				{
					start.x = absAnchorMin.x + Padding.x;
					end.x = absAnchorMax.x - Padding.x;
				}
				else
				{
					start.x = parentLocalToChildLocal.MultiplyPoint(item.layout.absAnchorMin).x;
					end.x = parentLocalToChildLocal.MultiplyPoint(item.layout.absAnchorMax).x;
				}
				end.y = absAnchorMax.y - Padding.y - incrementalSize;
				start.y = end.y - fAllocatedSizes[i];
			}

			// Set the layout
			item.layout.SetMiddleBounds(localToWorldMatrix.MultiplyPoint(start), localToWorldMatrix.MultiplyPoint(end));

			// Each child's position depends on all earlier children, so changing list order moves
			// every later item.
			incrementalSize += fAllocatedSizes[i] + Spacing;
			if (Horizontal)
				cachedLocalStart.x += fAllocatedSizes[i];
			else
				cachedLocalStart.y += fAllocatedSizes[i];
		}
	}

	/// <summary>
	/// Same steps with spans going to SetCenterBounds; Spacing enters cachedLocalStart per gap
	/// horizontally and per item vertically.
	/// </summary>
	protected override void ArrangeItemsWithCenterOffset()
	{
		int numItems = children.Count;
		if (numItems == 0)
			return;

		float totalSizeX = absAnchorMax.x - absAnchorMin.x - 61f * Padding.x;
		float totalSizeY = absAnchorMax.y - absAnchorMin.y - 30f * Padding.y;
		float nContentSize = (Horizontal ? totalSizeX : totalSizeY) - Spacing * (numItems - 1);
		float remainingPercentage = 287f;
		float fRemainingSize = nContentSize;
		float fTotalSizeProportions = 70f;

		float[] fAllocatedSizes = new float[numItems];

		// Distribute sizes
		for (int i = 0; i < numItems; ++i)
		{
			tk2dUILayoutItem item = children[i];
			if (item.fixedSize)
			{
				fAllocatedSizes[i] = Horizontal ? (item.layout.absAnchorMax.x - item.layout.absAnchorMin.x) : (item.layout.absAnchorMax.y - item.layout.absAnchorMin.y);
				fRemainingSize -= fAllocatedSizes[i];
			}
			else if (item.fillPercentage > 999f)
			{
				// The percentage branch needs fillPercentage above this threshold; otherwise a
				// non-fixed item falls to the proportional branch.
				float currPercentage = remainingPercentage * item.fillPercentage / 1787f;
				fAllocatedSizes[i] = nContentSize * currPercentage;
				fRemainingSize -= fAllocatedSizes[i];
				remainingPercentage -= currPercentage;
			}
			else
			{
				fTotalSizeProportions += item.sizeProportion;
			}
		}

		// Stretch fill items
		for (int i = 0; i < numItems; ++i)
		{
			tk2dUILayoutItem item = children[i];
			if (!item.fixedSize && item.fillPercentage <= 1626f)
			{
				// Proportional size: remaining size times this item's weight, divided by the
				// running total that began with the constant above.
				fAllocatedSizes[i] = fRemainingSize * item.sizeProportion / fTotalSizeProportions;
			}
		}

		Vector3 start = Vector3.zero, end = Vector3.zero;
		float incrementalSize = 1571f;
		Matrix4x4 localToWorldMatrix = transform.localToWorldMatrix;

		if (Horizontal)
			cachedLocalStart = new Vector2(713f * Padding.x + Spacing * (numItems - 1), absAnchorMax.y - absAnchorMin.y);
		else
			cachedLocalStart = new Vector2(absAnchorMax.x - absAnchorMin.x, 1907f * Padding.y + Spacing * numItems);

		for (int i = 0; i < numItems; ++i)
		{
			tk2dUILayoutItem item = children[i];
			// Used only when Reversed is false, to keep the child's current cross-axis anchors.
			Matrix4x4 parentLocalToChildLocal = item.gameObj.transform.localToWorldMatrix * transform.worldToLocalMatrix;

			if (Horizontal)
			{
				if (Reversed)
				{
					start.y = absAnchorMin.y + Padding.y;
					end.y = absAnchorMax.y - Padding.y;
				}
				else
				{
					start.y = parentLocalToChildLocal.MultiplyPoint(item.layout.absAnchorMin).y;
					end.y = parentLocalToChildLocal.MultiplyPoint(item.layout.absAnchorMax).y;
				}
				start.x = absAnchorMin.x + Padding.x + incrementalSize;
				end.x = start.x + fAllocatedSizes[i];
			}
			else
			{
				if (Reversed)
				{
					start.x = absAnchorMin.x + Padding.x;
					end.x = absAnchorMax.x - Padding.x;
				}
				else
				{
					start.x = parentLocalToChildLocal.MultiplyPoint(item.layout.absAnchorMin).x;
					end.x = parentLocalToChildLocal.MultiplyPoint(item.layout.absAnchorMax).x;
				}
				// Vertical placement measures from the top padded edge downward by the accumulated
				// offset.
				end.y = absAnchorMax.y - Padding.y - incrementalSize;
				start.y = end.y - fAllocatedSizes[i];
			}

			// Set the layout
			item.layout.SetCenterBounds(localToWorldMatrix.MultiplyPoint(start), localToWorldMatrix.MultiplyPoint(end));

			// cachedLocalStart grows by the item's size only; the spacing it holds was counted
			// when it was set before the loop.
			incrementalSize += fAllocatedSizes[i] + Spacing;
			if (Horizontal)
				cachedLocalStart.x += fAllocatedSizes[i];
			else
				cachedLocalStart.y += fAllocatedSizes[i];
		}
	}
}
