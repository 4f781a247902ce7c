using UnityEngine;

/// <summary>
/// Container layout positions widgets in a line, either horizontally or vertically, spreading remaining space
/// amongst the widgets by their size proportions. If widgets are fixed size, they aren't affected by the spreading.
/// </summary>
public partial class tk2dUILayoutContainerSizer : tk2dUILayoutContainer
{
    /// <summary>
    /// True if this container is horizontal (items are laid out horizontally).
    /// False if this container is vertical (items are laid out vertically)
    /// </summary>
    public bool Horizontal;

    /// <summary>
    /// Spacing between items laid out in this container
    /// </summary>
    public float Spacing = 0;

    /// <summary>
    /// True if items are stretched across the container on the other axis.
    /// </summary>
    public bool Reversed;

    /// <summary>
    /// Margin between the container's bounds and its items.
    /// </summary>
    public Vector2 Padding;


    protected override void ArrangeItems()
    {
        int numItems = items.Count;
        if (numItems == 0)
        {
            return;
        }
        float innerContainerSize = MaxOffset.x - MinOffset.x - Padding.x * 2.0f;
        float innerContainerHeight =  MaxOffset.y - MinOffset.y - Padding.y * 2.0f;
        float innerTotalPaddingWidth = Spacing * (numItems - 1);
        // Spacing sits only between items, so there are numItems - 1 gaps. For example, a width of
        // 100 with padding 5 and three items at spacing 2 gives 90 - 4 = 86.
        float innerTotalSpace = ((Horizontal) ? innerContainerSize : innerContainerHeight) - innerTotalPaddingWidth;
        float innerRemainder = 1.0f;

        float innerTotalSizeToDistribute = innerTotalSpace;
        float innerTotalProportions = 0.0f;
        float[] innerItemSizes = new float[numItems];
        for(int i = 0; i < numItems; ++i)
        {
            tk2dUILayoutItem layoutItem = items[i];
            if (layoutItem.fixedSize) 
            {
                innerItemSizes[i] = Horizontal ? layoutItem.layout.MaxOffset.x - layoutItem.layout.MinOffset.x : layoutItem.layout.MaxOffset.y - layoutItem.layout.MinOffset.y;
                innerTotalSizeToDistribute -= innerItemSizes[i];
            }
            else if (layoutItem.fillPercentage > 0.0f)
            {
                // Each percentage applies to the fraction still unclaimed, not to the whole. For
                // example, two items at 50% take 0.5 and then 0.25 of the space, leaving 0.25.
                float innerCurrentSizePercent = innerRemainder * (layoutItem.fillPercentage) / 100.0f;
                // The share is taken from the space after gaps, before fixed items are removed, so
                // fixed and percentage items can together claim more than exists.
                innerItemSizes[i] = innerTotalSpace * innerCurrentSizePercent;
                innerTotalSizeToDistribute -= innerItemSizes[i];
                innerRemainder -= innerCurrentSizePercent;
            }
            else
            {       
                //Tally up the total proportions of the non fixed size items to distribute
                innerTotalProportions += layoutItem.sizeProportion;
            } 
        }       
                
        for(int i = 0; i < numItems; ++i)
        {
            tk2dUILayoutItem layoutItem = items[i];
            if (!layoutItem.fixedSize && layoutItem.fillPercentage <= 0.0f)
            {
                // Weighted items split only what fixed and percentage items left, in proportion to
                // their sizeProportion.
                innerItemSizes[i] = innerTotalSizeToDistribute * layoutItem.sizeProportion / innerTotalProportions;
            }
        }
        
        Vector3 innerPosition = Vector3.zero;
        Vector3 innerSize = Vector3.zero;
        float innerCurrentOffset = 0;
        // Position them accordingly
        Matrix4x4 innerAsd = transform.localToWorldMatrix;
                
        if (Horizontal)
        {
            // This starts as padding plus gaps along the main axis, and the loop adds each item's
            // size, so it ends as the total length used.
            numVerticalSections = new Vector2(2.0f * Padding.x + Spacing * (numItems - 1), MaxOffset.y - MinOffset.y);
        }
        else
        {
            numVerticalSections = new Vector2(MaxOffset.x - MinOffset.x, 2.0f * Padding.y + Spacing * (numItems - 1));
        }
        
        for(int i = 0; i < numItems; ++i)
        {
            tk2dUILayoutItem layoutItem = items[i];
            Matrix4x4 innerRelativeMatrix = transform.worldToLocalMatrix * layoutItem.gameObj.transform.localToWorldMatrix;
            if (Horizontal)
            {
                if (Reversed)
                {
                    // Reversed stretches items across the padded cross axis; otherwise each item
                    // keeps its own cross-axis extent.
                    innerPosition.y = MinOffset.y + Padding.y;
                    innerSize.y = MaxOffset.y - Padding.y;
                }
                else
                {
                    innerPosition.y = innerRelativeMatrix.MultiplyPoint(layoutItem.layout.MinOffset).y;
                    innerSize.y = innerRelativeMatrix.MultiplyPoint(layoutItem.layout.MaxOffset).y;
                }
                innerPosition.x = MinOffset.x + Padding.x + innerCurrentOffset;
                innerSize.x = innerPosition.x + innerItemSizes[i];
            }
            else
            {
                if (Reversed)
                {
                    innerPosition.x = MinOffset.x + Padding.x;
                    innerSize.x = MaxOffset.x - Padding.x;
                }
                else
                {
                    innerPosition.x = innerRelativeMatrix.MultiplyPoint(layoutItem.layout.MinOffset).x;
                    innerSize.x = innerRelativeMatrix.MultiplyPoint(layoutItem.layout.MaxOffset).x;
                }
                // Vertical layout runs downward from the top edge.
                innerSize.y = MaxOffset.y - Padding.y - innerCurrentOffset;
                innerPosition.y = innerSize.y - innerItemSizes[i];
            }
            // Bounds are built in container-local space and converted to world space here.
            layoutItem.layout.SetBounds(innerAsd.MultiplyPoint(innerPosition), innerAsd.MultiplyPoint(innerSize));
            innerCurrentOffset += innerItemSizes[i] + Spacing;
            if(Horizontal)
                numVerticalSections.x += innerItemSizes[i];
            else
                numVerticalSections.y += innerItemSizes[i];
        }
    }
}
