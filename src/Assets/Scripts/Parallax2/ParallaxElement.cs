/*
 * Wraps one pooled sprite object for a parallax layer and picks which element definition appears
 * at a given element index. The provider reseeds its randomizer with the index before each
 * weighted pick. It then hands the same randomizer to the new element, whose vertical offset is
 * the next draw after that pick. The element's bounds are the renderer bounds, widened by the
 * definition's right padding, and the layer code uses them to place neighbours edge to edge.
 */
using Generation.Randomness;
using UnityEngine;

namespace Assets.Scripts.Parallax2
{
    class ParallaxElement
    {
        public GameObject gameObject { get; private set; }
        private float rightPadding;
        public float y { get; private set; }

        public ParallaxElement(GameObject prefab, LayerDefinition layerDefinition, ElementDefinition elementDefinition,
            RandomizerLFSR randomizer)
        {
            // The pool is keyed by the layer definition, so the object must be returned under that
            // same key, as ParallaxLayer2.Destroy does.
            gameObject = SingletonManager.PoolManager.Take(prefab, layerDefinition);
            gameObject.name = layerDefinition.name;
            gameObject.GetComponent<SpriteRenderer>().sprite = elementDefinition.sprite;
            rightPadding = elementDefinition.rightPadding;
            // This draw comes right after the Weighted call in ElementForIndex, so it depends on
            // that pick.
            y = randomizer.Float(elementDefinition.yRange);
        }

        public Bounds bounds
        {
            get
            {
                Bounds bounds = gameObject.renderer.bounds;
                // Zero or negative padding leaves the renderer bounds unchanged.
                if (rightPadding > 0)
                {
                    // Expand grows size.x by the full amount, half on each side, so a padding of 2
                    // widens the box by 1 on the left and 1 on the right.
                    bounds.Expand(Vector3.right*rightPadding);
                }
                return bounds;
            }
        }
    }

    class ParallaxElementProvider
    {
        private readonly LayerDefinition layerDefinition;
        private readonly RandomizerLFSR randomizer = new RandomizerLFSR(0);
        private GameObject elementPrefab;

        public ParallaxElementProvider(GameObject elementPrefab, LayerDefinition layerDefinition)
        {
            this.elementPrefab = elementPrefab;
            this.layerDefinition = layerDefinition;

            // Only enabled layers are checked, so a disabled layer may hold elements with no
            // sprite without throwing.
            if (layerDefinition.enabled)
            {
                ValidateElementDefinitions(layerDefinition);
            }
        }

        private static void ValidateElementDefinitions(LayerDefinition layerDefinition)
        {
            foreach (var elementDefinition in layerDefinition.elements)
            {
                if (elementDefinition.sprite == null)
                {
                    throw new System.Exception("Layer " + layerDefinition.name + " has an element with no Sprite defined.");
                }
            }
        }

        public ParallaxElement ElementForIndex(int index)
        {
            // The seed comes from the element index, so the pick depends on which index is asked
            // for.
            randomizer.UpdateSeed(index);
            ElementDefinition elementDefinition = randomizer.Weighted(layerDefinition.elements);
            return new ParallaxElement(elementPrefab, layerDefinition, elementDefinition, randomizer);
        }
    }
}
