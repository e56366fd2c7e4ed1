/*
 * A position returned by a provider, with a flag that marks custom points.
 */
using UnityEngine;

public struct ProviderPoint
{
    public Vector2 position;
    public readonly bool custom;

    public ProviderPoint(Vector2 position, bool custom)
    {
        this.position = position;
        this.custom = custom;
    }
}
