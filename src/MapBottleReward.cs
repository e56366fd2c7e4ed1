/*
 * Plays the reward effect for a collected bottle on the UI layer. The widget tracks the bottle's
 * screen position, shows a label, a glow and an icon, then after a delay emits particles toward a
 * target and fades out.
 */
using Generation;
using UnityEngine;

public class MapBottleReward : MonoBehaviour
{
    private const float EmissionTime = 0.2f;
    /// <summary>
    /// How long the reward stays over the bottle before the particles fly.
    /// </summary>
    private const float ShowingRewardTime = 1.5f;
    public UILabel rewardLabel;
    public GameObject revealingGlow;
    public FlyingParticles particles;
    public ParticleSystem fireworks;
    public GameObject rewardIcon;

    private MapDialog mapDialog;
    private Vector3 bottleWorldPosition;
    private bool followWorldPosition;

    public float AnimateReward(Vector3 bottleWorldPosition, Transform target, int amount, TextKey rewardTextKey)
    {
        this.bottleWorldPosition = bottleWorldPosition;
        mapDialog = SingletonManager.StateManager.MenuManager.mapPanel.mapDialog;

        transform.localPosition = WorldToNGUIPosition(bottleWorldPosition);

        rewardLabel.GetComponent<TextHandler>().Key = rewardTextKey;

        UITweener[] tweeners = rewardLabel.GetComponents<UITweener>();
        foreach (UITweener tweener in tweeners)
        {
            tweener.tweenFactor = 0;
            tweener.PlayForward();
        }
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("CollectKey");

        particles.target = target;

        TweenScale revealingGlowTween = revealingGlow.GetComponent<TweenScale>();
        revealingGlowTween.tweenFactor = 0;
        revealingGlowTween.PlayForward();

        rewardLabel.gameObject.SetActive(true);
        revealingGlow.SetActive(true);
        rewardIcon.SetActive(true);

        // While set, Update re-projects the bottle each frame, so the reward stays over it if the
        // camera moves.
        followWorldPosition = true;

        SingletonManager.TimeManager.NotifyAfter(ShowingRewardTime, () =>
        {
            // Stops following, emits the particles, hides the icon, halts the fireworks, and
            // reverses the glow and label fades.
            followWorldPosition = false;
            
            particles.Emit(EmissionTime, amount, false);
            rewardIcon.SetActive(false);
            fireworks.emissionRate = 0;

            revealingGlowTween.tweenFactor = 1;
            revealingGlowTween.PlayReverse();

            TweenAlpha tween = rewardLabel.GetComponent<TweenAlpha>();
            tween.tweenFactor = 1;
            tween.PlayReverse();
        });

        // The object is destroyed 3 seconds after the call, independent of the returned duration.
        Destroy(gameObject, 3f);
        return ShowingRewardTime + 0.2f + particles.particleLifeTime;
    }

    private void Update()
    {
        if (!followWorldPosition)
        {
            return;
        }

        transform.localPosition = WorldToNGUIPosition(bottleWorldPosition);
    }

    public Vector2 WorldToNGUIPosition(Vector3 worldPosition)
    {
        // World point to screen point through the map camera, then to NGUI coordinates through the
        // map dialog.
        Vector2 screenPos = SingletonManager.StateManager.MenuManager.map3D.mapCamera.CachedCamera.WorldToScreenPoint(worldPosition);
        return mapDialog.ScreenToNGUIPosition(screenPos);
    }
}
