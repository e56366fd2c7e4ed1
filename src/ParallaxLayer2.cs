/*
 * Keeps a contiguous row of pooled sprite elements for one layer covering the camera's horizontal
 * view plus a margin on each side. Each Update projects the viewport edges onto the layer's z
 * plane, seeds the row if it is empty, adds elements at either end until the range is covered,
 * then returns to the pool any end elements lying wholly outside it. firstIndex and lastIndex hold
 * the element index at each end, and the provider derives each element's look from that index.
 * Each growth or trim loop gives up with an error after about 100 steps.
 */
using Assets.Scripts.Parallax2;
using System.Collections.Generic;
using UnityEngine;

class ParallaxLayer2
{
    /// <summary>
    /// Fraction of the visible width added on each side: a 20-unit-wide view gets 2 units of margin
    /// per side.
    /// </summary>
    private const float RelativeMargin = 0.1f;
    private const float CameraDistance = 20f;
    private const float PixelScale = 3;

    private int layerIndex;
    private Camera camera;
    private ParallaxDefinition parallaxDefinition;
    private ParallaxElementProvider elementProvider;

    /// <summary>
    /// The row always spans firstIndex through lastIndex, and the first element created has index
    /// 0.
    /// </summary>
    private int firstIndex;
    private int lastIndex;

    private int infiniteLoopCounter;

    LinkedList<ParallaxElement> elements = new LinkedList<ParallaxElement>();
    private LayerDefinition layerDefinition;

    public ParallaxLayer2(ParallaxDefinition parallaxDefinition, int layerIndex, LayerDefinition layerDefinition)
    {
        this.parallaxDefinition = parallaxDefinition;
        this.layerIndex = layerIndex;
        this.layerDefinition = layerDefinition;
        elementProvider = new ParallaxElementProvider(parallaxDefinition.elementPrefab, layerDefinition);
        camera = SingletonManager.MainCamera;
    }

    public void Update()
    {
        if (!layerDefinition.enabled)
        {
            return;
        }

        // Viewport x 0 and 1 at mid-height give the left and right view edges on the layer's
        // plane.
        float minX = BorderX(0f);
        float maxX = BorderX(1f);
        float diffX = maxX - minX;
        float margin = diffX * RelativeMargin;
        Prepare();
        CreateMissingElements(minX - margin, maxX + margin);
        DestroyOldElements(minX - margin, maxX + margin);
    }

    private float BorderX(float viewportX)
    {
        Ray ray = camera.ViewportPointToRay(new Vector3(viewportX, 0.5f, camera.farClipPlane));
        return MathUtils.ProjectToZPlane(ray, layerDefinition.baseTransform.z).x;
    }

    private void Prepare()
    {
        if (elements.Count == 0)
        {
            // The seed element gets index 0 and starts at the combined base x, extending right.
            elements.AddLast(Create(0, parallaxDefinition.baseTransform.x + layerDefinition.baseTransform.x, true));
        }
    }

    private void CreateMissingElements(float minX, float maxX)
    {
        infiniteLoopCounter = 0;
        // Each new element's left edge is set at the current last element's right bound, padding
        // included, so elements touch without gaps.
        while (LastBounds().max.x < maxX)
        {
            // The post-increment lets 101 elements through in one call before stopping.
            if (infiniteLoopCounter++ > 100)
            {
                Debug.LogError("Infinite loop. Stopping.");
                return;
            }
            lastIndex++;
            ParallaxElement element = Create(lastIndex, LastBounds().max.x, true);
            elements.AddLast(element);
        }

        infiniteLoopCounter = 0;
        // Going left, each new element's right edge is set at the first element's left bound.
        while (FirstBounds().min.x > minX)
        {
            if (infiniteLoopCounter++ > 100)
            {
                Debug.LogError("Infinite loop. Stopping.");
                return;
            }
            firstIndex--;
            ParallaxElement element = Create(firstIndex, FirstBounds().min.x, false);
            elements.AddFirst(element);
        }
    }

    private Bounds FirstBounds()
    {
        return elements.First.Value.bounds;
    }

    private Bounds LastBounds()
    {
        return elements.Last.Value.bounds;
    }

    private void DestroyOldElements(float minX, float maxX)
    {
        infiniteLoopCounter = 0;
        // Removes the first element only when its right edge lies left of the range, so partly
        // visible elements stay.
        while (FirstBounds().max.x < minX)
        {
            if (infiniteLoopCounter++ > 100)
            {
                Debug.LogError("Infinite loop. Stopping.");
                return;
            }
            firstIndex++;
            Destroy(elements.First.Value);
            elements.RemoveFirst();
        }

        infiniteLoopCounter = 0;
        // Removes the last element only when its left edge lies right of the range.
        while (LastBounds().min.x > maxX)
        {
            if (infiniteLoopCounter++ > 100)
            {
                Debug.LogError("Infinite loop. Stopping.");
                return;
            }
            lastIndex--;
            Destroy(elements.Last.Value);
            elements.RemoveLast();
        }
    }

    private ParallaxElement Create(int elementIndex, float x, bool forward)
    {
        // (total z + 20) / 20, so a combined z of 20 gives 2 and a z of 0 gives 1; the scale
        // factor below is that times 3.
        float distanceMultiplier = (parallaxDefinition.baseTransform.z + layerDefinition.baseTransform.z + CameraDistance) / CameraDistance;
        ParallaxElement element = elementProvider.ElementForIndex(elementIndex);
        // Layer index 0 uses sorting layer "Parallax1".
        string sortingLayer = "Parallax" + (layerIndex + 1);
        element.gameObject.renderer.sortingLayerName = sortingLayer;
        element.gameObject.transform.localScale *= distanceMultiplier*PixelScale;
        // Measured after scaling, so width and height include the new size and the right padding.
        float width = element.bounds.size.x;
        float height = element.bounds.size.y;
        // Forward means x is the left edge; backward means x is the right edge and the element
        // spans x − width to x.
        float beginX = forward ? x : x - width;
        // The lowest ground point under the element's span sets its base height.
        float minGroundInBounds = SingletonManager.LevelManager.currentLevel.ApproximatelyLowestGroundPointInRange(beginX, beginX + width).y;
        // Centres the element so its bottom sits on the lowest ground plus the base y, with the
        // layer y and the random element y scaled by depth.
        element.gameObject.transform.position = new Vector3(
            forward ? x + width / 2 : x - width / 2,
            height / 2
                + parallaxDefinition.baseTransform.y
                + minGroundInBounds
                + (layerDefinition.baseTransform.y + element.y)*distanceMultiplier,
            parallaxDefinition.baseTransform.z + layerDefinition.baseTransform.z);
        // Layer 0 gets queue 1000 and layer 2 gets 998, so later layers draw earlier.
        element.gameObject.renderer.material.renderQueue = 1000 - layerIndex;
        return element;
    }

    private void Destroy(ParallaxElement element)
    {
        // Returned under the layer definition, the same key used when it was taken.
        SingletonManager.PoolManager.Return(element.gameObject, layerDefinition);
    }

    /// <summary>
    /// Returns every element to the pool and empties the row, so the next Update seeds a fresh one.
    /// </summary>
    public void Clear()
    {
        foreach (ParallaxElement element in elements)
        {
            Destroy(element);
        }
        elements.Clear();
    }
}
