/*
 * Logs candidate homing-bomb speeds for each bird at upgrade levels 0, 0.5 and 1, derived from
 * that bird's top-speed and drag ranges. It runs once on the first Update and again from the
 * Recompute context menu. Entries in birdsParameters pair by index with the fixed list of six bird
 * types, so there can be no more than six.
 */
using UnityEngine;

public class HomingBombParametersCheck : MonoBehaviour
{
    public EconomyParameters ecoParams;
    public BirdUpgradeParameters[] birdsParameters;
    Bird currentBird;
    bool computed = false;
    BirdType[] types = new BirdType[] { BirdType.Franky, BirdType.Frida, BirdType.Brainy, BirdType.PinkBat, BirdType.Ramses, BirdType.Rocky };

    public float a = 0.5f;
    public float b = 0.5f;
    void Compute(BirdUpgradeParameters parameters, BirdType type)
    {
        float lowT = parameters.GetValue(UpgradeParameter.TopSpeed, 0);
        float highT = parameters.GetValue(UpgradeParameter.TopSpeed, 1);
        float lowD = parameters.GetValue(UpgradeParameter.Drag, 0);
        float highD = parameters.GetValue(UpgradeParameter.Drag, 1);

        
        
        float low = BombSpeed(0, lowT, highT, lowD, highD);
        float mid = BombSpeed(0.5f, lowT, highT, lowD, highD);
        float high = BombSpeed(1, lowT, highT, lowD, highD);

        Debug.Log("Values for " + type +": " + lowT + " - " + highT + " : " + lowD + " - " + highD + "   Computed bomb speeds: " + low + " / " + mid + " / " + high);
    }

    float BombSpeed(float upgradeLevel, float topSpeedLow, float topSpeedHigh, float dragLow, float dragHigh)
    {
        float topSpeed = Mathf.Lerp(topSpeedLow, topSpeedHigh, upgradeLevel);
        float drag = Mathf.Lerp(dragLow, dragHigh, upgradeLevel);

        // The two tuning terms vanish at level 0; with a = 0.5 and top speeds 11 to 16, level 0.5
        // gives topSpeed 13.5 and adds 1.25, while drag 0.2 to 0.6 adds b times sqrt(0.2), about
        // 0.22 at b = 0.5.
        return MathUtils.Map(topSpeed, 11, 16, 15, 18) + a * (topSpeed - topSpeedLow) + b * Mathf.Sqrt(drag - dragLow);
    }

    float BombAcceleration(float bombSpeed)
    {
        return MathUtils.Map(bombSpeed, 16f, 25f, 1f, 1.4f);
    }

    private void Update()
    {
        if (!computed)
        {
            Recompute();
            this.computed = true;
        }
    }

    [ContextMenu("Recompute")]
    private void Recompute()
    {
        for (int i = 0; i < birdsParameters.Length; i++)
        {
            BirdUpgradeParameters u = birdsParameters[i];
            Compute(u, types[i]);
        }
    }
}
