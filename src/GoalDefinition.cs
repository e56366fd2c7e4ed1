/*
 * Stores one level goal as a goal kind, a time limit and an item kind, and turns it into
 * localization keys for long and short objective text. Each goal kind reads only the fields it
 * needs: the timed goal uses seconds, and the avoid and collect goals use itemType. IsValid checks
 * that this pairing makes sense. An unknown kind gives an empty text key, and the kind is logged
 * when debug is on.
 */
using System;
using UnityEngine;

[Serializable]
public class GoalDefinition
{
	public GoalType type;
	public float seconds;
	public BandAidType itemType;

    /// <summary>
    /// A timed goal accepts zero seconds, avoid goals need an avoidable item kind, collect goals
    /// need a collectible one, and any unlisted kind is invalid.
    /// </summary>
    public bool IsValid
    {
        get
        {
            switch(type)
            {
                case GoalType.FinishWithinTime:
                    return seconds >= 0;
                case GoalType.ReachFinishLine:
                case GoalType.AvoidAllHazards:
                case GoalType.AvoidGround:
                    return true;
                case GoalType.AvoidAllItems:
                    return BandAid.IsAvoidable(itemType);
                case GoalType.CollectAllItems:
                case GoalType.CollectHalfOfItems:
                    return BandAid.IsCollectible(itemType);
                default:
                    return false;
            }
        }
    }

    public TextKey ObjectiveMessage()
    {
        switch(type)
        {
            case GoalType.FinishWithinTime:
                // The formatted time goes in as an argument to the key, so the long and short
                // messages share one key.
                return new TextKey("goal.beattime", Language.GetFormattedTimespan(seconds, true, false));
            case GoalType.AvoidAllItems:
                // The suffix is the lowercased enum name, so an item kind named Balloon gives
                // "goal.avoidall.balloon". Each item kind used here needs a matching text key.
                return new TextKey("goal.avoidall." + itemType.ToString().ToLower());
            case GoalType.AvoidAllHazards:
                return new TextKey("goal.avoidhazards.long");
            case GoalType.AvoidGround:
                return new TextKey("goal.avoidground.long");
            case GoalType.CollectAllItems:
                return new TextKey("goal.collectall." + itemType.ToString().ToLower());
			case GoalType.CollectHalfOfItems:
                return new TextKey("goal.collecthalf." + itemType.ToString().ToLower());
			case GoalType.ReachFinishLine:
                return new TextKey("goal.reachfinish");
            default:
                if(SingletonManager.debug)
                {
					UnityEngine.Debug.Log("Unknown GoalType: " + type);
                }
                return Language.Empty;
        }
    }

	public TextKey ShortObjectiveMessage()
	{
        switch(type)
        {
            case GoalType.FinishWithinTime:
                return new TextKey("goal.beattime", Language.GetFormattedTimespan(seconds, true, false));
            case GoalType.AvoidAllHazards:
                return new TextKey("goal.avoidhazards.short");
            case GoalType.AvoidGround:
                return new TextKey("goal.avoidground.short");
            case GoalType.AvoidAllItems:
                // Unlike the long message, the short avoid text leaves out the item kind.
                return new TextKey("goal.avoidall");
            case GoalType.CollectAllItems:
                // The suffix is appended without a dot, so Balloon gives
                // "goal.collectallballoons".
                return new TextKey("goal.collectall" + GetCollectTypeForShortMessage());
            case GoalType.CollectHalfOfItems:
                return new TextKey("goal.collecthalf" + GetCollectTypeForShortMessage());
            case GoalType.ReachFinishLine:
                return new TextKey("goal.reachfinish.short");
            default:
                if(SingletonManager.debug)
                {
					UnityEngine.Debug.Log("Unknown GoalType: " + type);
                }
                return Language.Empty;
        }
	}

    private string GetCollectTypeForShortMessage()
    {
        // Hazard kinds map to "hazards", Balloon maps to "balloons", and every other kind falls
        // through to "items".
        return BandAid.IsHazardType(itemType) ? "hazards" : itemType == BandAidType.Balloon ? "balloons" : "items";
    }
}
