/*
 * Drives one goal star on the game-over screen. Initialize resets every tween and particle object
 * and sets the star's starting look from whether the goal is achieved now and whether it was
 * achieved before. AnimateStar stores the coin reward, plays the explosion, experience particles
 * and star scale, waits, then fades the coin reward in over the goal text. SendCoins emits coin
 * particles and counts the label down to zero, after which the coins fade out and the goal text
 * fades back in. CoinsReward is the state that AnimateStar, ShowCoinsReward and SendCoins share;
 * Initialize resets it to 0.
 */
using System.Collections;
using System.Diagnostics;
using UnityEngine;

public class GameOverStar : MonoBehaviour
{
    /// <summary>
    /// Also the delay between the star burst and the coin reward appearing.
    /// </summary>
    public const float ExperienceEmissionDuration = 0.5f;
    /// <summary>
    /// Both the coin particle emission time and the time the counter takes to reach zero.
    /// </summary>
    public const float CoinsAnimationDuration = 0.5f;

    public UILabel goalText;
    public TweenScale starTween;
    public TweenAlpha starAlpha;
    public GameObject starGlow;
    public LightweightFireworks explosion;
    public FlyingParticles experienceParticles;
    public GameObject coinsReward;
    public UILabel coinRewardLabel;
    public FlyingParticles coinParticles;
    public TweenColor coinsTweenColor;
    public TweenAlpha coinsTweenAlpha;
    public TweenAlpha goalTweenAlpha;

    /// <summary>
    /// Text colour used by AnimateStarText for an unachieved goal.
    /// </summary>
    private readonly Color unachievedColor = new Color(50 / 255f, 115 / 255f, 180 / 255f);

    public bool GoalAchieved { get; private set; }

    public bool GoalPreviouslyAchieved { get; private set; }

    public int CoinsReward { get; private set; }

    public void Initialize(GoalDefinition goalDefinition, bool achieved, bool previouslyAchieved)
    {
        CoinsReward = 0;
        GoalAchieved = achieved;
        GoalPreviouslyAchieved = previouslyAchieved;
        goalText.gameObject.SetActive(false);
        // A null definition gets an empty key; timed goals are overwritten just below so the star
        // shows the formatted time limit.
        goalText.GetComponent<TextHandler>().Key = goalDefinition == null ? Language.Empty : goalDefinition.ObjectiveMessage();
        if (goalDefinition != null && goalDefinition.type == GoalType.FinishWithinTime)
        {
            goalText.GetComponent<TextHandler>().Key = new TextKey("goal.beattime.star", Language.GetFormattedTimespan(goalDefinition.seconds));
        }
        explosion.gameObject.SetActive(false);
        coinsReward.gameObject.SetActive(false);
        coinParticles.gameObject.SetActive(false);
        experienceParticles.gameObject.SetActive(false);
        goalTweenAlpha.enabled = false;
        goalTweenAlpha.Sample(0, false);
        // Drops the hide-coins callback that AnimateCoinsCounter adds, so a reused star does not
        // run it again.
        coinsTweenAlpha.onFinished.Clear();
        coinsTweenAlpha.enabled = false;
        coinsTweenAlpha.Sample(0, false);
        coinsTweenColor.enabled = false;
        coinsTweenColor.Sample(0, false);
        starAlpha.enabled = false;
        starTween.enabled = false;
        // Three starting states: achieved before and now shows the star at full alpha with no
        // animation pending; not achieved hides the star; newly achieved keeps the star active at
        // alpha 0 for AnimateStar to reveal.
        if (previouslyAchieved && achieved)
        {
            starTween.gameObject.SetActive(true);
            starGlow.SetActive(false);
            starTween.tweenFactor = 0.3f;
            starTween.Sample(0, false);
            starAlpha.Sample(1f, false);
        }
        else if (!achieved)
        {
            starGlow.SetActive(false);
            starTween.gameObject.SetActive(false);
            starAlpha.Sample(0f, false);
            starAlpha.enabled = false;
        }
        else
        {
            starGlow.SetActive(false);
            starTween.Sample(0f, false);
            starAlpha.Sample(0f, false);
            starTween.gameObject.SetActive(true);
        }
    }

    public IEnumerator AnimateStar(int coinsRewardAmount)
    {
        CoinsReward = coinsRewardAmount;
        explosion.gameObject.SetActive(true);
        // Passing true includes inactive children, so every explosion tween restarts from factor
        // 0.
        UITweener[] starExplosionTweeners = explosion.GetComponentsInChildren<UITweener>(true);

        foreach (UITweener starExplosionTweener in starExplosionTweeners)
        {
            starExplosionTweener.tweenFactor = 0;
            starExplosionTweener.PlayForward();
        }

        explosion.Trigger();
        experienceParticles.gameObject.SetActive(true);
        experienceParticles.Emit(ExperienceEmissionDuration);
        starAlpha.Sample(1, false);
        starTween.tweenFactor = 0;
        starTween.PlayForward();
        starTween.gameObject.SetActive(true);
        goalText.color = Color.white;
        yield return this.WaitForUnscaledSeconds(ExperienceEmissionDuration);
        yield return StartCoroutine(ShowCoinsReward());
    }

    public IEnumerator AnimateStarText(bool unachieved)
    {
        goalText.gameObject.SetActive(true);
        // Starts the text fade halfway through the tween, not from fully transparent.
        goalTweenAlpha.tweenFactor = 0.5f;
        goalText.color = unachieved ? unachievedColor : Color.white;
        goalTweenAlpha.PlayForward();
        if (!unachieved)
        {
            starTween.PlayForward();
        }
        // Completes when the goal text fade tween stops running.
        yield return this.WaitWhileScriptActive(goalTweenAlpha);
    }

    public void ShowGoalDefinition(bool show)
    {
        if (show)
        {
            goalText.gameObject.SetActive(true);
        }
        ShowTweener(goalTweenAlpha, show);
    }

    public void ShowCoins(bool show)
    {
        ShowTweener(coinsTweenAlpha, show);
    }

    /// <summary>
    /// Snaps to the starting end before playing, so showing always runs 0 to 1 and hiding runs 1 to
    /// 0, whatever state the tween was in before.
    /// </summary>
    private void ShowTweener(UITweener tweener, bool show)
    {
        tweener.tweenFactor = show ? 0 : 1;
        tweener.Sample(show ? 0f : 1f, false);
        if (show)
        {
            tweener.PlayForward();
        }
        else
        {
            tweener.PlayReverse();
        }
    }

    public IEnumerator ShowCoinsReward()
    {
        coinRewardLabel.text = CoinsReward.ToString("f0");
        coinsReward.SetActive(true);
        ShowGoalDefinition(false);
        ShowCoins(true);

        yield return this.WaitWhileScriptActive(coinsTweenAlpha);
    }

    public void SendCoins()
    {
        coinParticles.gameObject.SetActive(true);
        coinParticles.Emit(CoinsAnimationDuration);
        this.StartCoroutineIfActive(AnimateCoinsCounter(CoinsReward));
    }

    public IEnumerator AnimateCoinsCounter(float coins)
    {
        // Speed is in coins per Stopwatch tick. For 100 coins over 0.5 s that is 200 coins per
        // second divided by Stopwatch.Frequency. Each frame subtracts the elapsed ticks times this
        // speed, so the count reaches zero after about 0.5 s at any frame rate.
        float speed = coins / CoinsAnimationDuration / Stopwatch.Frequency;
        long prevTime = Stopwatch.GetTimestamp();
        GameOverPanel.EnableLoopTween(coinsTweenColor, true);
        while (coins > 0)
        {
            // Yields before the first step so the first subtraction covers a real frame interval.
            yield return null;
            long curTime = Stopwatch.GetTimestamp();
            // The clamp keeps the label from showing a negative count on the last frame.
            coins = Mathf.Max(0, coins - (curTime - prevTime) * speed);
            prevTime = curTime;
            coinRewardLabel.text = coins.ToString("f0");
        }
        GameOverPanel.EnableLoopTween(coinsTweenColor, false);
        coinRewardLabel.text = "0";
        // The coin panel is deactivated only after its fade-out finishes; Initialize clears this
        // callback.
        coinsTweenAlpha.onFinished.Add(new EventDelegate(delegate
        {
            coinsReward.SetActive(false);
        }));
        ShowCoins(false);
        ShowGoalDefinition(true);
    }
}
