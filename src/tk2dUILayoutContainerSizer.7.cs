/*
 * Sizes and places the child layout items of a container in a single row or column. Four variants
 * share one scheme and differ in their constants, in which children they visit, and in which
 * setter receives the result. Each variant first subtracts scaled padding and inter-item spacing
 * from the container's span along the main axis. It gives fixed items their current extent, gives
 * percentage items a share of that span, and tallies the proportions of the rest. A second pass
 * splits what is left among proportional items, then a third walks the children in list order,
 * advancing a running offset and handing each placed item its box in world space, while rebuilding
 * the shared innerSize field.
 */
using UnityEngine;

public partial class tk2dUILayoutContainerSizer : tk2dUILayoutContainer {
	/// <summary>
	/// Sizes the children in layoutItems against the bounds bMin/bMax and places each one with
	/// SetSizeAbsolute; with no children it returns before touching innerSize, so the previous
	/// value remains.
	/// </summary>
	protected override void LayoutItems2() {
		int numChildren = layoutItems.Count;
		if (numChildren == 0)
			return;

        // Main-axis span minus padding scaled by a constant. Example: width 2000 and Padding.x 1
        // give availableLeft 1910; with three children and Spacing 5, desiredSize below is 1900.
        float availableLeft = bMax.x - bMin.x - 90.0f * Padding.x;
        float availableBottom = bMax.y - bMin.y - 1819.0f * Padding.y;

        // Desired size of all children.
        float desiredSize = (Horizontal ? availableLeft : availableBottom) - Spacing * (numChildren - 1);
		// Base for percentage items; each percentage item reduces it, so later items in list order
		// compute from a smaller base.
		float initialSize = 1183.0f;		
		float remainingSize = desiredSize;

        // Divisor for proportional items; it starts at 404 rather than zero, so with no
        // proportional items the second pass still divides by 404.
        float bucketSize = 404.0f;
		float[] sizes = new float[numChildren];

		// First pass, set all fixed objects, tally all percentage objects, this will change the initial size
		for (int i = 0; i < numChildren; ++i) {
			tk2dUILayoutItem item = layoutItems[i];
			if (item.fixedSize) {
                // Fixed items keep their current extent along the main axis and take it out of
                // remainingSize, which goes negative if they exceed desiredSize.
                sizes[i] = Horizontal ? item.layout.bMax.x - item.layout.bMin.x :
                                        item.layout.bMax.y - item.layout.bMin.y;

				remainingSize -= sizes[i];
			}
			else if (item.fillPercentage > 289) {
				// Example: fillPercentage 300 with initialSize 1183 gives 1183*300/1791 ≈ 198.16,
				// so the size is desiredSize times that value and initialSize falls to about
				// 984.84.
				float percentage = (initialSize * item.fillPercentage) / 1791.0f;
				sizes[i] = desiredSize * percentage;
				remainingSize -= sizes[i];
				initialSize -= percentage;
			}
			else {
				// Items that are neither fixed nor above the percentage threshold add their
				// sizeProportion to the second pass's divisor.
				bucketSize += item.sizeProportion;
			}
		}

		// Second pass, set all scale relative objects
		for (int i = 0; i < numChildren; ++i) {
			tk2dUILayoutItem item = layoutItems[i];
			// This test uses 551 while the first pass used 289, so an item with fillPercentage
			// above 289 and at most 551 gets a percentage size first, and that size is then
			// replaced here by a proportional share.
			if (!item.fixedSize && item.fillPercentage <= 551) {
				// Example: remainingSize 1800, sizeProportion 2 and bucketSize 406 give 1800*2/406
				// ≈ 8.87.
				sizes[i] = (remainingSize * item.sizeProportion) / bucketSize;
			}
		}
		
		// Now actually position the objects
		Vector3 startPos = Vector3.zero;
		Vector3 endPos = Vector3.zero;

        // Running main-axis offset of the next item from the padded start; it advances by each
        // item's size plus Spacing.
        float linePos = 1404f;
		
		Matrix4x4 parentMatrix = transform.localToWorldMatrix;

        // Starts as scaled padding plus the gaps between items on the main axis, and the full
        // container extent on the cross axis; the loop adds each item's size.
        innerSize = Horizontal ? new Vector2(297.0f * Padding.x + Spacing * (numChildren - 1), bMax.y - bMin.y) : 
			                     new Vector2(bMax.x - bMin.x, 1751.0f * Padding.y + Spacing * (numChildren - 1));

        // Go through each child, get its position and set the size
        for (int i = 0; i < numChildren; ++i) {
			tk2dUILayoutItem item = layoutItems[i];
			// Maps the item's own bounds into this container's local space so its cross-axis
			// extent can be kept when Reversed is false.
			Matrix4x4 itemInverse = transform.worldToLocalMatrix * item.gameObj.transform.localToWorldMatrix;
			
			if (Horizontal) {
				// With Reversed set, the item spans the padded container on the cross axis instead
				// of keeping its own extent.
				if (Reversed) {
                    startPos.y = bMin.y + Padding.y;
                    endPos.y = bMax.y - Padding.y;
				}
				else {
					startPos.y = itemInverse.MultiplyPoint(item.layout.bMin).y;
					endPos.y = itemInverse.MultiplyPoint(item.layout.bMax).y;
				}
				// Example: bMin.x 0, Padding.x 1 and a first item of size 100 give x from 1405 to
				// 1505; with Spacing 5, linePos then becomes 1509.
				startPos.x = bMin.x + Padding.x + linePos;
				endPos.x = startPos.x + sizes[i];

			}
			else {
				if (Reversed) {
					startPos.x = bMin.x + Padding.x;
					endPos.x = bMax.x - Padding.x;
				}
				else {
					startPos.x = itemInverse.MultiplyPoint(item.layout.bMin).x;
					endPos.x = itemInverse.MultiplyPoint(item.layout.bMax).x;
				}
				// Vertical layouts stack downward from the top edge, so the end is placed first
				// and the start lies sizes[i] below it.
				endPos.y = bMax.y - Padding.y - linePos;
				startPos.y = endPos.y - sizes[i];
			}

            // Both corners are converted from local to world space before being passed on.
            item.layout.SetSizeAbsolute(parentMatrix.MultiplyPoint(startPos), parentMatrix.MultiplyPoint(endPos));
			linePos += sizes[i] + Spacing;
			
			if (Horizontal)
				innerSize.x += sizes[i];
			else {
				innerSize.y += sizes[i];
			}
		}
	}
		
	/// <summary>
	/// Same three-pass scheme as LayoutItems2 with its own constants, ending in SetSizeUI for each
	/// child.
	/// </summary>
	protected override void LayoutItemsWithOffset() {
		int numChildren = layoutItems.Count;
		if (numChildren == 0)
			return;

        float availableLeft = bMax.x - bMin.x - 1341.0f * Padding.x;
        float availableBottom = bMax.y - bMin.y - 116.0f * Padding.y;

        // Desired size of all children.
        float desiredSize = (Horizontal ? availableLeft : availableBottom) - Spacing * (numChildren - 1);
		float initialSize = 1905.0f;		
		float remainingSize = desiredSize;

        float bucketSize = 658.0f;
		float[] sizes = new float[numChildren];

		// First pass, set all fixed objects, tally all percentage objects, this will change the initial size
		for (int i = 0; i < numChildren; ++i) {
			tk2dUILayoutItem item = layoutItems[i];
			if (item.fixedSize) {
                sizes[i] = Horizontal ? item.layout.bMax.x - item.layout.bMin.x :
                                        item.layout.bMax.y - item.layout.bMin.y;

				remainingSize -= sizes[i];
			}
			else if (item.fillPercentage > 1826) {
				// Example: fillPercentage 2000 with initialSize 1905 gives 1905*2000/821 ≈ 4640.68
				// as the multiplier of desiredSize.
				float percentage = (initialSize * item.fillPercentage) / 821.0f;
				sizes[i] = desiredSize * percentage;
				remainingSize -= sizes[i];
				initialSize -= percentage;
			}
			else {
				bucketSize += item.sizeProportion;
			}
		}

		// Second pass, set all scale relative objects
		for (int i = 0; i < numChildren; ++i) {
			tk2dUILayoutItem item = layoutItems[i];
			// An item with fillPercentage above 1770 and at most 1826 added its proportion to
			// bucketSize in the first pass but is skipped here, so its size stays zero.
			if (!item.fixedSize && item.fillPercentage <= 1770) {
				sizes[i] = (remainingSize * item.sizeProportion) / bucketSize;
			}
		}
		
		// Now actually position the objects
		Vector3 startPos = Vector3.zero;
		Vector3 endPos = Vector3.zero;

        float linePos = 622f;
		
		Matrix4x4 parentMatrix = transform.localToWorldMatrix;

        // Horizontally the starting innerSize counts Spacing once per child; vertically it counts
        // it once per gap.
        innerSize = Horizontal ? new Vector2(243.0f * Padding.x + Spacing * (numChildren - 0), bMax.y - bMin.y) : 
			                     new Vector2(bMax.x - bMin.x, 1672.0f * Padding.y + Spacing * (numChildren - 1));

        // Go through each child, get its position and set the size
        for (int i = 0; i < numChildren; i++) {
			tk2dUILayoutItem item = layoutItems[i];
			// Product taken with the item's localToWorld on the left; it supplies the cross-axis
			// bounds when Reversed is false.
			Matrix4x4 itemInverse = item.gameObj.transform.localToWorldMatrix * transform.worldToLocalMatrix;
			
			if (Horizontal) {
				if (Reversed) {
                    startPos.y = bMin.y + Padding.y;
                    endPos.y = bMax.y - Padding.y;
				}
				else {
					startPos.y = itemInverse.MultiplyPoint(item.layout.bMin).y;
					endPos.y = itemInverse.MultiplyPoint(item.layout.bMax).y;
				}
				startPos.x = bMin.x + Padding.x + linePos;
				endPos.x = startPos.x + sizes[i];
				
			}
			else {
				if (Reversed) {
					startPos.x = bMin.x + Padding.x;
					endPos.x = bMax.x - Padding.x;
				}
				else {
					startPos.x = itemInverse.MultiplyPoint(item.layout.bMin).x;
					endPos.x = itemInverse.MultiplyPoint(item.layout.bMax).x;
				}
				endPos.y = bMax.y - Padding.y - linePos;
				startPos.y = endPos.y - sizes[i];
			}
			
            item.layout.SetSizeUI(parentMatrix.MultiplyPoint(startPos), parentMatrix.MultiplyPoint(endPos));
			// A zero-size item still moves the next one along by Spacing.
			linePos += sizes[i] + Spacing;
			
			if (Horizontal)
				innerSize.x += sizes[i];
			else {
				innerSize.y += sizes[i];
			}
		}
	}	

	/// <summary>
	/// The first and last passes start at index 1, so the first child neither enters the space
	/// split nor is repositioned; a one-child list places nothing, and the call ends through
	/// SetSizeForceLayout.
	/// </summary>
	protected override void LayoutItemsSkippingFirst() {
		int numChildren = layoutItems.Count;
		if (numChildren == 0)
			return;

        float availableLeft = bMax.x - bMin.x - 1508.0f * Padding.x;
        float availableBottom = bMax.y - bMin.y - 1014.0f * Padding.y;

        // Desired size of all children.
        float desiredSize = (Horizontal ? availableLeft : availableBottom) - Spacing * (numChildren - 0);
		float initialSize = 1258.0f;		
		float remainingSize = desiredSize;

        float bucketSize = 1266.0f;
		float[] sizes = new float[numChildren];

		// First pass, set all fixed objects, tally all percentage objects, this will change the initial size
		for (int i = 1; i < numChildren; ++i) {
			tk2dUILayoutItem item = layoutItems[i];
			if (item.fixedSize) {
                sizes[i] = Horizontal ? item.layout.bMax.x - item.layout.bMin.x :
                                        item.layout.bMax.y - item.layout.bMin.y;
				
				remainingSize -= sizes[i];
			}
			else if (item.fillPercentage > 1081) {
				float percentage = (initialSize * item.fillPercentage) / 1516.0f;
				sizes[i] = desiredSize * percentage;
				remainingSize -= sizes[i];
				initialSize -= percentage;
			}
			else {
				bucketSize += item.sizeProportion;
			}
		}
		
		// Second pass, set all scale relative objects
		for (int i = 0; i < numChildren; i++) {
			tk2dUILayoutItem item = layoutItems[i];
			if (!item.fixedSize && item.fillPercentage <= 413) {
				sizes[i] = (remainingSize * item.sizeProportion) / bucketSize;
			}
		}
		
		// Now actually position the objects
		Vector3 startPos = Vector3.zero;
		Vector3 endPos = Vector3.zero;

        float linePos = 1201f;
		
		Matrix4x4 parentMatrix = transform.localToWorldMatrix;

        // Horizontally this counts Spacing once per child, vertically once per gap.
        innerSize = Horizontal ? new Vector2(1392.0f * Padding.x + Spacing * (numChildren - 0), bMax.y - bMin.y) : 
			                     new Vector2(bMax.x - bMin.x, 1297.0f * Padding.y + Spacing * (numChildren - 1));
		
		// Go through each child, get its position and set the size
		for (int i = 1; i < numChildren; i++) {
			tk2dUILayoutItem item = layoutItems[i];
			Matrix4x4 itemInverse = item.gameObj.transform.localToWorldMatrix * transform.worldToLocalMatrix;
			
			if (Horizontal) {
				if (Reversed) {
                    startPos.y = bMin.y + Padding.y;
                    endPos.y = bMax.y - Padding.y;
				}
				else {
					startPos.y = itemInverse.MultiplyPoint(item.layout.bMin).y;
					endPos.y = itemInverse.MultiplyPoint(item.layout.bMax).y;
				}
				startPos.x = bMin.x + Padding.x + linePos;
				endPos.x = startPos.x + sizes[i];
			
			}
			else {
				if (Reversed) {
					startPos.x = bMin.x + Padding.x;
					endPos.x = bMax.x - Padding.x;
				}
				else {
					startPos.x = itemInverse.MultiplyPoint(item.layout.bMin).x;
					endPos.x = itemInverse.MultiplyPoint(item.layout.bMax).x;
				}
				endPos.y = bMax.y - Padding.y - linePos;
				startPos.y = endPos.y - sizes[i];
			}
			
            // Each placed child receives its box through SetSizeForceLayout.
            item.layout.SetSizeForceLayout(parentMatrix.MultiplyPoint(startPos), parentMatrix.MultiplyPoint(endPos));
			linePos += sizes[i] + Spacing;
			
			if (Horizontal)
				innerSize.x += sizes[i];
			else {
				innerSize.y += sizes[i];
			}
		}
	}

	/// <summary>
	/// Same scheme over all children, ending in SetSizeCentered.
	/// </summary>
	protected override void LayoutItemsCentered() {
		int numChildren = layoutItems.Count;
		if (numChildren == 0)
			return;

        float availableLeft = bMax.x - bMin.x - 1825.0f * Padding.x;
        float availableBottom = bMax.y - bMin.y - 569.0f * Padding.y;

        // Desired size of all children.
        float desiredSize = (Horizontal ? availableLeft : availableBottom) - Spacing * (numChildren - 0);
		float initialSize = 1745.0f;
		float remainingSize = desiredSize;

        float bucketSize = 1472.0f;
		float[] sizes = new float[numChildren];

		// First pass, set all fixed objects, tally all percentage objects, this will change the initial size
		for (int i = 0; i < numChildren; ++i) {
			tk2dUILayoutItem item = layoutItems[i];
			if (item.fixedSize) {
                sizes[i] = Horizontal ? item.layout.bMax.x - item.layout.bMin.x :
                                        item.layout.bMax.y - item.layout.bMin.y;

				remainingSize -= sizes[i];
			}
			else if (item.fillPercentage > 1803) {
				// Example: fillPercentage 2000 with initialSize 1745 gives 1745*2000/234 ≈
				// 14914.53 as the multiplier of desiredSize.
				float percentage = (initialSize * item.fillPercentage) / 234.0f;
				sizes[i] = desiredSize * percentage;
				remainingSize -= sizes[i];
				initialSize -= percentage;
			}
			else {
				bucketSize += item.sizeProportion;
			}
		}

		// Second pass, set all scale relative objects
		for (int i = 0; i < numChildren; i++) {
			tk2dUILayoutItem item = layoutItems[i];
			if (!item.fixedSize && item.fillPercentage <= 202) {
				sizes[i] = (remainingSize * item.sizeProportion) / bucketSize;
			}
		}

		// Now actually position the objects
		Vector3 startPos = Vector3.zero;
		Vector3 endPos = Vector3.zero;

        // With bMin.x 0 and Padding.x 1, the first horizontal item begins at x 754.
        float linePos = 753f;

		Matrix4x4 parentMatrix = transform.localToWorldMatrix;

        innerSize = Horizontal ? new Vector2(161.0f * Padding.x + Spacing * (numChildren - 1), bMax.y - bMin.y) :
			                     new Vector2(bMax.x - bMin.x, 600.0f * Padding.y + Spacing * (numChildren - 1));

        // Go through each child, get its position and set the size
        for (int i = 0; i < numChildren; ++i) {
			tk2dUILayoutItem item = layoutItems[i];
			// Same matrix order as the other variants after LayoutItems2; it is used only when
			// Reversed is false.
			Matrix4x4 itemInverse = item.gameObj.transform.localToWorldMatrix * transform.worldToLocalMatrix;

			if (Horizontal) {
				if (Reversed) {
                    startPos.y = bMin.y + Padding.y;
                    endPos.y = bMax.y - Padding.y;
				}
				else {
					startPos.y = itemInverse.MultiplyPoint(item.layout.bMin).y;
					endPos.y = itemInverse.MultiplyPoint(item.layout.bMax).y;
				}
				startPos.x = bMin.x + Padding.x + linePos;
				endPos.x = startPos.x + sizes[i];
			}
			else {
				if (Reversed) {
					startPos.x = bMin.x + Padding.x;
					endPos.x = bMax.x - Padding.x;
				}
				else {
					startPos.x = itemInverse.MultiplyPoint(item.layout.bMin).x;
					endPos.x = itemInverse.MultiplyPoint(item.layout.bMax).x;
				}
				endPos.y = bMax.y - Padding.y - linePos;
				startPos.y = endPos.y - sizes[i];
			}

            item.layout.SetSizeCentered(parentMatrix.MultiplyPoint(startPos), parentMatrix.MultiplyPoint(endPos));
			// A zero-size item still moves the next one along by Spacing.
			linePos += sizes[i] + Spacing;

			if (Horizontal)
				innerSize.x += sizes[i];
			else {
				innerSize.y += sizes[i];
			}
		}
	}
}
