/*
 * Pairs a sprayer's surface vertex with a provider point at that vertex's position, carrying
 * whether the placement was customized.
 */
using UnityEngine;
using Generation;

public struct PoisonSprayerPoint {
    public readonly SurfaceVertex surfaceVertex;
    public readonly ProviderPoint providerPoint;

    public PoisonSprayerPoint(SurfaceVertex vertex, bool custom) {
        surfaceVertex = vertex;
        providerPoint = new ProviderPoint(vertex.point, custom);
    }
}
