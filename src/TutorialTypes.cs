/// <summary>
/// Describes a tutorial step by its type, with members to check whether it is relevant, Prepare,
/// Start, a per-frame Update that returns a bool, and Clean. It also enumerates the tutorial kinds,
/// from controls and upgrades through special skills, offers, races and braking.
/// </summary>
public interface Tutorial
{
    TutorialType type { get; }
    bool IsRelevant();
    void Prepare();
    void Start();
    bool Update();
    void Clean();
}

public enum TutorialType
{
    Controls,
    FirstUpgrade,
    SecondUpgrade,
    ThirdUpgrade,
    FourthUpgrade,
    Story,
    Energy,
    Coins,
    FirstSpecialSkill,
    SpecialSkillEnergy,
    SpecialSkillSuperMagnet,
    SpecialSkillBoost,
    SpecialSkillTeleport,
    SpecialSkillShield,
    SpecialSkillSlowMotion,
    SpecialSkillRevival,
    FirstWingsRefill,
    Direction,
    ContinueOnEndless,
    Facebook,
    OutOfEnergy,
    GameplayGoals,
    RestartLevel,
    FacebookReward,
    RaceIntroduction,
    TrophyIntroduction,
    WingsIntroduction,
    FirstTimeLimitedOffer,
    SecondTimeLimitedOffer,
    BrakingTutorialThreeStars,
    BrakingTutorialStarted
}
