/*
 * Asset data for a parallax setup: an element prefab, a base offset and a list of layers. Each
 * layer has a name used as the pool key and object name, its own offset, a list of weighted
 * elements and an enabled flag. Each element gives a sprite, right padding, a vertical range and a
 * weight (default 1), exposed through IWeighted for weighted picks.
 */
using System.Collections.Generic;
using Assets.Scripts.Support.Weight;
using UnityEngine;

public class ParallaxDefinition : ScriptableObject
{
    public GameObject elementPrefab;

    public Vector3 baseTransform;

    public List<LayerDefinition> layers;
}

[System.Serializable]
public class LayerDefinition
{
    public string name;
    public Vector3 baseTransform;
    public List<ElementDefinition> elements;
    public bool enabled = true;
}

[System.Serializable]
public class ElementDefinition : IWeighted
{
    public Sprite sprite;
    public float rightPadding;
    public Range yRange;
    public float weight = 1.0f;
    public float Weight { get { return weight; } }
}
