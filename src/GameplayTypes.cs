/*
 * Defines gameplay enums for in-run effects, energy events, level goals, level kinds and upgrade
 * stats. It also declares an interface for steering-arrow data and one for effect logic that is
 * initialized with a bird and a messenger and then updated.
 */
using UnityEngine;

public enum EffectType
{
    None,
    Boost,
    Shield,
    SlowMotion,
    SuperMagnet,
    Teleport,
    Revival,
    ExtraEnergy,
    EnergyTheft
}

public enum EnergyUpdateType
{
    Collected,
    Warning,
    OutOfEnergy,
    HeartAttack,
    /// <summary>
    /// Pickup, EnergyRegenerationStarted and EnergyFull all equal Collected (zero), so comparisons
    /// cannot tell any of them apart from Collected.
    /// </summary>
    Pickup = Collected,
    EnergyRegenerationStarted = Collected,
    EnergyFull = Collected
}

public enum GoalType
{
    FinishWithinTime,
    CollectAllItems,
    CollectHalfOfItems,
    AvoidAllItems,
    NotUsed,
    ReachFinishLine,
    AvoidAllHazards,
    AvoidGround
}

public enum LevelType
{
    Disabled,
    Endless,
    Stunt,
    Racing,
    Tutorial
}

public enum UpgradeParameter
{
    Rotation,
    TopSpeed,
    /// <summary>
    /// Drag is pinned to 4, which leaves 2 and 3 unnamed, so EnergyDrainTime is 5 and Magnetism is
    /// 6.
    /// </summary>
    Drag = 4,
    EnergyDrainTime,
    Magnetism
}

public interface IArrowDataProvider
{
    float MaximumTargetDistance { get; }
    float CurrentForceMultiplier { get; }
    bool ShowArrow { get; }
    float SpeedLimitFactor { get; }
    Vector3 BirdSpaceTarget { get; }
    float TargetFollowSpeed { get; }
    float TurnRate { get; }
}

internal interface IEffectLogic
{
    bool expired { get; }
    float relativeTimeLeft { get; }
    void Initialize(Bird bird, State.Messenger messenger);
    void Restart();
    void Update();
    bool PreventCollision();
    void OnCollision();
}
