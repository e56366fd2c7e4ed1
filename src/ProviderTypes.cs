/// <summary>
/// Contracts for providers: data that can draw debug output, and parameters that add placement,
/// spacing distances, an enabled flag and a probability.
/// </summary>
public interface IProviderData
{
    void DebugDraw();
}

public interface IProviderParameters : IToggleable, IProbability
{
    ItemPlacement ItemPlacement { get; }
    float DistanceToCollectibles { get; }
    float DistanceToHazards { get; }
}

public enum ItemPlacement
{
    GroundOnly,
    IslandOnly,
    Everywhere
}
