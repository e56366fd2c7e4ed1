/*
 * Holds the settings that describe one kind of generated area, plus a Unity component that owns
 * one copy of them and repairs its defaults in the editor. AreaProvider reads the data of each
 * enabled component when it picks areas. It uses placementRange, minDistanceBetweenSameArea,
 * testingOnlyThis, allowPlacingRepeatedly and nextAllowedTypeMask to filter or weight candidates,
 * and ascensionWithDelta with maxDeltaAt to set start heights. OnValidate fills in maxDeltaAt and
 * debugColor2 when they are unset. It also runs FixRanges on the island parameters while
 * versionCode is still 0.
 */
using System;
using UnityEngine;

public partial class AreaDefinitionData
{

    /// <summary>
    /// Used as a bit index into nextAllowedTypeMask via 1 &lt;&lt; (int)type. AreaProvider also
    /// uses it to keep TypeH_Start areas out of every segment after the first.
    /// </summary>
    public AreaTypeTag  type;
    /// <summary>
    /// Unity does not save this field, so it returns to 0 whenever the object is deserialized
    /// again, and the next OnValidate runs FixRanges once more.
    /// </summary>
    [NonSerialized]
    public int          versionCode = 0;
    public bool         isEnabled = true;
    public bool         allowsCloudsToSplit = false;
    /// <summary>
    /// RandomAreaDefinition returns the first definition in the list with this set, before any
    /// other filter or weight is applied.
    /// </summary>
    public bool         testingOnlyThis = false;        // For testing, use this same area definition at all times
    public bool         allowPlacingRepeatedly = false; // Set to true for areas that are allowed to be put right after themselves
                                                        // or whose clones can be placed right after them
    
    [Probability(10, 0, 1)]    // Softening value 10, minimum value 0, maximum value 1.
    public float        weight = 1;     
    /// <summary>
    /// Only applied when above 0. Suppose the current x minus this definition's last recorded area
    /// end is at or below this value, for example 300 - 250 = 50 &lt;= 80. Then the weight drops to
    /// 0.001 instead of the area being excluded.
    /// </summary>
    public float        minDistanceBetweenSameArea = 0f;

    /// <summary>
    /// When the current x is below minimum, the definition is skipped. When x is above maximum, its
    /// weight drops to 0.0001. OnValidate also copies maximum into maxDeltaAt when that is 0.
    /// </summary>
    [MinMax(-10000, 10000, 100, 1000, 100, 1000)]
    public Ranged       placementRange = new Ranged(0, 10000);

    /// <summary>
    /// Evaluated with GetValue(area start x, maxDeltaAt) when blending into a new area, so the
    /// delta is spread over x up to maxDeltaAt.
    /// </summary>
    [GeneratorParamDeltaLimits(-20, 5, 20, -5)]
    public DeltableParam ascensionWithDelta = new DeltableParam(4.0f, -4.0f);
    /// <summary>
    /// A value of 0 is replaced by placementRange.maximum in OnValidate, so it cannot stay at 0.
    /// </summary>
    public float        maxDeltaAt;     // Area x position at which the delta parameters reach their max

    public IslandParameters    islandParameters = new IslandParameters();

    public bool         generateTrees;
    public TreeTypeMask treeTypeMask = TreeTypeMask.Simple;

    public LandingType landingType;

    public ProbabilisticParameters  cloudParameters = new ProbabilisticParameters();
    public ProbabilisticParameters  coinParameters = new ProbabilisticParameters();
    public ProbabilisticParameters  balloonParameters = new ProbabilisticParameters();
    public ProbabilisticParameters  triplicatorParameters = new ProbabilisticParameters();
    public ProbabilisticParameters enemyAlertParameters = new ProbabilisticParameters();

    public ProbabilisticParameters  windGustParameters = new ProbabilisticParameters();
    public ProbabilisticParameters  hawkParameters = new ProbabilisticParameters();
    public ProbabilisticParameters  enemyRocketParameters = new ProbabilisticParameters();
    public ProbabilisticParameters  blackHolesParameters = new ProbabilisticParameters();
    public ProbabilisticParameters  flyingSaucersParameters = new ProbabilisticParameters();
    public ProbabilisticParameters asteroidsParameters = new ProbabilisticParameters();
    public ProbabilisticParameters twoPlanesParameters = new ProbabilisticParameters();
    public ProbabilisticParameters birdsParameters = new ProbabilisticParameters();
    public ProbabilisticParameters zigZagRocketsParameters = new ProbabilisticParameters();
    public ProbabilisticParameters circularHawkParameters = new ProbabilisticParameters();
    public ProbabilisticParameters defensiveHawkParameters = new ProbabilisticParameters();

    public ProbabilisticParameters purpleDevilCrowParameters = new ProbabilisticParameters();
    public ProbabilisticParameters aggressiveHawkParameters = new ProbabilisticParameters();
    public ProbabilisticParameters stealthCactusJumpingParameters = new ProbabilisticParameters();
    public ProbabilisticParameters saucerFormationParameters = new ProbabilisticParameters();
    public ProbabilisticParameters saucerFormationCoinsParameters = new ProbabilisticParameters();
    public ProbabilisticParameters aggressiveBirdParameters = new ProbabilisticParameters();
    public ProbabilisticParameters splitterRocketParameters = new ProbabilisticParameters();
    public ProbabilisticParameters sandStormParameters = new ProbabilisticParameters();

    public ProbabilisticParameters swarmParameters = new ProbabilisticParameters();
    public ProbabilisticParameters recycleBinParameters = new ProbabilisticParameters();

    [GameVersion]
    public int     minGameVersion         = -1;       //< Minimum game version that can have this component
    [GameVersion]
    public int     maxGameVersion         = -1;       //< Maximum game version that can have this component (-1 = ignore, 0 = only development)

    public Color    debugColor  = Color.white;
    /// <summary>
    /// While its alpha is 0, OnValidate rebuilds it as half of debugColor with alpha 0. It
    /// therefore keeps following debugColor, for example (1, 0.6, 0.2) gives (0.5, 0.3, 0.1, 0).
    /// </summary>
    public Color    debugColor2 = Color.black;      //< Draw full segments across to this color

    /// <summary>
    /// The bit for a candidate's type is 1 &lt;&lt; (int)type. A cleared bit only lowers the
    /// candidate's weight to 0.001, so that type can still follow this one.
    /// </summary>
    [AreaTypeTagMask]
    public int      nextAllowedTypeMask;            //< Which types of component can follow this one? 0 = all
}

/// <summary>
/// Editor-facing component whose data AreaProvider collects, and only when the component itself is
/// enabled.
/// </summary>
public class AreaDefinition : MonoBehaviour
{
    public AreaDefinitionData  areaDefinitionData = new AreaDefinitionData();

    /// <summary>
    /// Draws a vertical marker from y -100 to 100 at maxDeltaAt, except for start areas. Color is a
    /// struct, so forcing alpha on col leaves debugColor unchanged.
    /// </summary>
    internal void DebugDraw()
    {
        if(areaDefinitionData.type != AreaTypeTag.TypeH_Start)
        {
            float X = areaDefinitionData.maxDeltaAt;
            Color col = areaDefinitionData.debugColor;
            col.a = 1;
            Debug.DrawLine(new Vector3(X, -100), new Vector3(X, 100), col);
        }
	}

	/// <summary>
	/// Unity calls this in the editor when the component loads or a value changes, so every step
	/// here must be safe to repeat.
	/// </summary>
	public void OnValidate()
    {
        // Zero means unset, so the delta reaches its maximum at the far end of the placement
        // range.
        if(areaDefinitionData.maxDeltaAt == 0)
        {
            areaDefinitionData.maxDeltaAt = areaDefinitionData.placementRange.maximum;
        }

        // The derived color keeps alpha 0, so this branch runs again on every validation.
        if(areaDefinitionData.debugColor2.a == 0)
        {
            areaDefinitionData.debugColor2 = areaDefinitionData.debugColor * 0.5f;
            areaDefinitionData.debugColor2.a = 0;
        }
        // Forced opaque after debugColor2 has been derived, so the half-strength copy never
        // depends on this alpha.
        areaDefinitionData.debugColor.a = 1;

        // With versionCode reset on load, this runs on the first validation after each
        // deserialization. Setting it to 1 afterwards stops repeat calls within the same session.
        if (areaDefinitionData.versionCode == 0)
        {
            areaDefinitionData.islandParameters.FixRanges();
        }
        areaDefinitionData.versionCode = 1;
    }
}
