/*
 * Drives the race results panel in three coroutine stages. Initialize sets up the trophy icon, the
 * time and helper texts, and plays the best-time intro. CelebrateNewTrophy shows a big trophy,
 * flies it to the trophy icon and counts up any bonus trophies. SendExperience bursts experience
 * particles and animates the experience view by the reward gathered as trophies were added. The
 * stages share counters that Initialize resets, so it must run first; the two later stages do
 * nothing unless the trophy count rose.
 */
using DarkTonic.MasterAudio;
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class RacingResults : MonoBehaviour
{
    /// <summary>
    /// Text keys for the helper and best-time labels; WarmupLabels passes each one through
    /// MiscUtils.WarmupLabel.
    /// </summary>
    private const string HelperTextVictory = "multiplayer.results.victory";
    private const string HelperTextFinishFirst = "multiplayer.results.finishfirst";
    private const string HelperTextBeattime = "multiplayer.beattime";
    private const string HelperTextRacePosition = "multiplayer.results.raceposition";
    private const string HelperTextGlobalRanking = "multiplayer.globalranking";
    private const string BestTimeTextNewRecord = "gameplay.prompt.newrecord";
    private const string BestTimeTextRecord = "gameover.record";
    public UILabel bestTimeLabel;
    public UILabel timeLabel;
    public GameObject emptyTrophyIcon;
    public TweenScale trophyIcon;
    public TweenAlpha trophyIconFlash;
    public UILabel totalTrophiesLabel;
    public GameObject trophyIconGlow;
    public TextHandler helperText;

    public GameObject trophyCelebration;
    public TweenScale bigTrophyTweenScale;
    public TweenScale bigTrophy;
    public TweenPosition bigTrophyTweenPositionToIcon;
    public TweenScale bigTrophyTweenScaleToIcon;

    public TweenScale bonusTrophyTweenScale;
    public GameObject bonusTrophiesItems;
    public UILabel bonusTrophiesLabel;
    public FlyingParticles bonusTrophiesParticles;

    public FlyingParticles experienceParticles;
    public LightweightFireworks trophyExplosion;

    [SoundGroup]
    public string bigTrophyAppearsSound;
    [SoundGroup]
    public string bonusTrophiesAppearSound;
    [SoundGroup]
    public string trophyFlySound;
    [SoundGroup]
    public string trophyHitPanelSound;

    /// <summary>
    /// Trophy count before this race.
    /// </summary>
    private int previousTrophies;
    /// <summary>
    /// Count currently displayed. AddTrophies raises it from previousTrophies towards newTrophies
    /// as the animation plays.
    /// </summary>
    private int currentAnimationTrophies;
    private int newTrophies;
    private RacingLevelConfiguration raceConfiguration;
    /// <summary>
    /// Sum of per-trophy experience rewards added so far; SendExperience adds it to the previous
    /// experience.
    /// </summary>
    private int currentExperienceReward;
    /// <summary>
    /// Trophies beyond the first one gained, set inside the big trophy's appear callback.
    /// </summary>
    private int bonusTrophies;

    /// <summary>
    /// Completes only after the best-time intro: a new record waits for its fade tween and then 0.5
    /// s more, otherwise it waits 3 s. All waits use unscaled time.
    /// </summary>
    public IEnumerator Initialize(LevelIdentifier levelIdentifier, int newTrophiesAchieved, int previousTrophiesAchieved, float newTimeInSeconds, float oldBestTimeInSeconds)
    {
        newTrophies = newTrophiesAchieved;
        previousTrophies = previousTrophiesAchieved;

        currentAnimationTrophies = previousTrophies;
        raceConfiguration = LevelManager.GetRaceConfiguration(levelIdentifier);

        currentExperienceReward = 0;
        bonusTrophies = 0;

        bool newTrophyWon = newTrophies > previousTrophies;
        bool alreadyHaveMaximumTrophies = previousTrophies >= raceConfiguration.MaxTrophies;

        totalTrophiesLabel.gameObject.SetActive(previousTrophies > 0);
        totalTrophiesLabel.text = previousTrophies.ToString("D");

        // The glow is shown only when at least one trophy is already held and the player either
        // won more or is already at the maximum.
        trophyIconGlow.SetActive((newTrophyWon || alreadyHaveMaximumTrophies) && previousTrophies > 0);
        trophyIcon.gameObject.SetActive(previousTrophies > 0);
        emptyTrophyIcon.SetActive(previousTrophies <= 0);

        if (previousTrophies <= 0)
        {
            // When nothing is held and nothing was won, the empty icon's local x is set to the
            // negative of its parent's local x, which cancels that offset. Otherwise the icon sits
            // at its parent's origin.
            emptyTrophyIcon.transform.localPosition = new Vector3(newTrophies <= 0 ? -emptyTrophyIcon.transform.parent.localPosition.x : 0, 0, 0);
        }

        if (newTrophyWon)
        {
            helperText.Key = new TextKey(HelperTextVictory);
        }
        else
        {
            // A rank of -1 means exactly one score exists, so the text shows the time limit for
            // trophy index newTrophies instead of a position.
            int rank = GetRank(levelIdentifier);
            if (rank == -1)
            {
                helperText.Key = new TextKey(HelperTextBeattime, Language.GetFormattedTimespan(raceConfiguration.GetTimeLimitForTrophy(newTrophies)));
            }
            else
            {
                bool globalRankingShown = false;
                // At maximum trophies with an authenticated account, the global rank replaces the
                // local position. A faster time clears the text, submits the score, and updates
                // the rank in the request callback. A slower time reads the stored ranking at
                // once.
                if (alreadyHaveMaximumTrophies && SingletonManager.AccountManager.IsAuthenticated)
                {
                    globalRankingShown = true;
                    if (newTimeInSeconds < oldBestTimeInSeconds)
                    {
                        helperText.Key = Language.Literal(string.Empty);
                        SingletonManager.ProgressManager.SuperLeagueRequest(
                                            levelIdentifier,
                                            OwnFlightData.RacingScore(newTimeInSeconds),
                                            false,
                                            delegate { updateGlobalRanking(levelIdentifier); });
                    }
                    else
                    {
                        updateGlobalRanking(levelIdentifier);
                    }
                }

                if (!globalRankingShown)
                {
                    // A previous best of zero or less means no earlier finish, so the first-finish
                    // text is shown instead of the local position.
                    helperText.Key = oldBestTimeInSeconds <= 0 ? new TextKey(HelperTextFinishFirst) : new TextKey(HelperTextRacePosition, Language.GetRankText(rank));
                }
            }
        }

        helperText.gameObject.SetActive(true);

        trophyCelebration.SetActive(false);
        bonusTrophiesItems.SetActive(false);
        experienceParticles.gameObject.SetActive(false);

        timeLabel.GetComponent<TextHandler>().Key = Language.Literal(Language.GetFormattedTimespan(newTimeInSeconds));
        timeLabel.transform.localScale = Vector3.one;
        timeLabel.keepCrispWhenShrunk = UILabel.Crispness.Never;

        // A previous best of zero or less also counts as a new record.
        if (newTimeInSeconds < oldBestTimeInSeconds || oldBestTimeInSeconds <= 0)
        {
            bestTimeLabel.GetComponent<TextHandler>().Key = new TextKey(BestTimeTextNewRecord);

            TweenAlpha tweener = bestTimeLabel.GetComponent<TweenAlpha>();

            tweener.ResetToBeginning();
            tweener.PlayForward();

            yield return this.WaitWhileScriptActive(tweener);
            // Re-samples the tween at factor 0 after it has played.
            tweener.Sample(0, true);
            yield return this.WaitForUnscaledSeconds(0.5f);
        }
        else
        {
            bestTimeLabel.GetComponent<TextHandler>().Key = new TextKey(BestTimeTextRecord, Language.GetFormattedTimespan(oldBestTimeInSeconds));
            yield return this.WaitForUnscaledSeconds(3);
        }
    }

    /// <summary>
    /// Changes the helper text only when the player is in the roster. Otherwise the text keeps its
    /// earlier value, which can be the cleared literal.
    /// </summary>
    private void updateGlobalRanking(LevelIdentifier levelIdentifier)
    {
        RaceScores.Ranking ranking = SingletonManager.ProgressManager.RaceOpponentScores.GetPlayerRankingForLevel(levelIdentifier);
        if (ranking.IsPlayerInRoster)
        {
            helperText.Key = new TextKey(HelperTextGlobalRanking, Language.GetRankText(ranking.PlayerPosition));
        }
    }

    /// <summary>
    /// Returns -1 when exactly one score exists, or the 1-based index of the player's own entry.
    /// For example, the player's entry third of five gives 3. Returns 0 when no entry is the
    /// player's, including for an empty list.
    /// </summary>
    private int GetRank(LevelIdentifier levelIdentifier)
    {
        IList<RecordedFlight> scores = SingletonManager.ProgressManager.GetSortedHighscoresForLevel(levelIdentifier);
        if (scores.Count == 1)
        {
            return -1;
        }

        for (int i = 0; i < scores.Count; i++)
        {
            RecordedFlight flight = scores[i];
            if (flight.playerRef.IsSelfReference)
            {
                return i + 1;
            }
        }

        return 0;
    }

    private bool ShouldContinue()
    {
        return newTrophies > previousTrophies;
    }

    public IEnumerator CelebrateNewTrophy(Action newTrophyCelebration)
    {
        if (!ShouldContinue())
        {
            yield break;
        }

        bigTrophyTweenPositionToIcon.transform.localPosition = Vector3.zero;
        bigTrophyTweenScale.transform.localScale = Vector3.one;

        // After the local position is zeroed, the icon's world position is converted through the
        // tween object's own InverseTransformPoint and used as the fly target.
        bigTrophyTweenPositionToIcon.to = bigTrophyTweenPositionToIcon.transform.InverseTransformPoint(trophyIcon.transform.position);

        bigTrophyTweenScaleToIcon.Sample(0, false);
        bigTrophy.Sample(0, false);

        bigTrophy.gameObject.SetActive(true);
        trophyCelebration.SetActive(true);

        bigTrophyTweenScale.tweenFactor = 0;
        // Clearing first keeps callbacks from earlier runs from firing again.
        bigTrophyTweenScale.onFinished.Clear();
        bigTrophyTweenScale.onFinished.Add(new EventDelegate(delegate
        {
            // The big trophy itself accounts for one trophy. For example, with previous 1 and new
            // 4, the current count is 1, so bonus = 4 - 1 - 1 = 2.
            bonusTrophies = newTrophies - currentAnimationTrophies - 1;
            if (bonusTrophies > 0)
            {
                SingletonManager.TimeManager.NotifyAfter(1, delegate
                    {
                        bonusTrophiesParticles.gameObject.SetActive(false);
                        bonusTrophiesLabel.text = bonusTrophies.ToString("D");
                        bonusTrophyTweenScale.tweenFactor = 0;
                        bonusTrophyTweenScale.PlayForward();
                        bonusTrophiesItems.SetActive(true);
                        MasterAudio.PlaySoundAndForget(bonusTrophiesAppearSound);
                    });

            }

            newTrophyCelebration.SafeInvoke();

            bigTrophy.onFinished.Clear();
            bigTrophy.ResetToBeginning();
            bigTrophy.PlayForward();
        }));
        bigTrophyTweenScale.PlayForward();
        MasterAudio.PlaySoundAndForget(bigTrophyAppearsSound);

        trophyCelebration.gameObject.SetActive(true);

        // SendTrophies reads bonusTrophies, which the appear tween's finish callback above sets
        // during this wait.
        yield return this.WaitForUnscaledSeconds(3);

        yield return StartCoroutine(SendTrophies());
    }

    /// <summary>
    /// The reward comes from AddTrophies calls during CelebrateNewTrophy, so this must run after
    /// that coroutine. The view animates to the previous experience plus the reward over 0.5 s,
    /// after the particles' lifetime has passed.
    /// </summary>
    public IEnumerator SendExperience(ExperienceView experienceView, int previousExperience)
    {
        if (!ShouldContinue())
        {
            yield break;
        }

        trophyExplosion.gameObject.SetActive(true);

        // Inactive children are included, and every tweener restarts from factor 0 so the burst
        // replays in full.
        UITweener[] starExplosionTweeners = trophyExplosion.GetComponentsInChildren<UITweener>(true);
        foreach (UITweener starExplosionTweener in starExplosionTweeners)
        {
            starExplosionTweener.tweenFactor = 0;
            starExplosionTweener.PlayForward();
        }

        trophyExplosion.Trigger();

        experienceParticles.gameObject.SetActive(true);
        experienceParticles.Emit(0.3f);

        yield return this.WaitForUnscaledSeconds(experienceParticles.particleLifeTime);
        experienceView.AnimateExperienceToValue(previousExperience + currentExperienceReward, 0.5f);
    }

    /// <summary>
    /// Replays the big trophy, flies it to the icon, counts exactly one trophy on impact, then
    /// hands any bonus trophies to the counter animation.
    /// </summary>
    private IEnumerator SendTrophies()
    {
        bigTrophy.ResetToBeginning();
        bigTrophy.PlayForward();

        yield return this.WaitWhileScriptActive(bigTrophy);

        bigTrophyTweenPositionToIcon.tweenFactor = 0;
        bigTrophyTweenScaleToIcon.tweenFactor = 0;
        bigTrophyTweenScaleToIcon.PlayForward();
        bigTrophyTweenPositionToIcon.PlayForward();
        MasterAudio.PlaySoundAndForget(trophyFlySound);

        yield return this.WaitWhileScriptActive(bigTrophyTweenPositionToIcon);

        MasterAudio.PlaySoundAndForget(trophyHitPanelSound);

        AddTrophies(1);
        bigTrophy.gameObject.SetActive(false);
        bigTrophyTweenScale.PlayReverse();
        PlayOnce(trophyIcon, trophyIconFlash);

        if (bonusTrophies > 0)
        {
            yield return this.WaitForUnscaledSeconds(0.5f);

            bonusTrophiesParticles.gameObject.SetActive(true);

            yield return StartCoroutine(AnimateCounter(bonusTrophiesParticles.particleLifeTime, bonusTrophies, bonusTrophiesLabel, bonusTrophiesParticles, new UITweener[] { trophyIcon, trophyIconFlash }, AddTrophies));
        }

        // The trophy tutorial speech appears only when this race gave the first trophies ever and
        // that tutorial is not yet completed.
        if (previousTrophies == 0 && newTrophies > previousTrophies && !SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.TrophyIntroduction))
        {
            SingletonManager.StateManager.MenuManager.dialogs.ShowSimpleSpeechDialog(
                SpeechCharacter.Franky, UIScreenPosition.Left, null, new[] { new TextKey("tutorial.race.trophies") });
            SingletonManager.TutorialManager.CompleteTutorial(TutorialType.TrophyIntroduction);
        }
    }

    /// <summary>
    /// The experience reward is looked up by the new count minus one. For example, going from 1 to
    /// 2 trophies adds the reward for index 1.
    /// </summary>
    private void AddTrophies(int trophies)
    {
        currentAnimationTrophies += trophies;

        currentExperienceReward += raceConfiguration.GetExperienceRewardForTrophy(currentAnimationTrophies - 1);

        totalTrophiesLabel.text = currentAnimationTrophies.ToString("D");
        // The first trophy switches the display from the empty icon to the full icon with glow.
        if (!totalTrophiesLabel.gameObject.activeSelf)
        {
            totalTrophiesLabel.gameObject.SetActive(true);
            trophyIcon.gameObject.SetActive(true);
            emptyTrophyIcon.SetActive(false);
            trophyIconGlow.SetActive(true);
        }
    }

    /// <summary>
    /// Counts the label down from quantity to 0 over duration at quantity/duration per second,
    /// measured with Stopwatch wall time. For example, 5 over 2 s runs at 2.5 per second. In
    /// parallel it starts the total counter, and it completes only when that counter signals it has
    /// finished.
    /// </summary>
    private IEnumerator AnimateCounter(float duration, int quantity, UILabel label, FlyingParticles particles, UITweener[] totalCounterIconTween, Action<int> updateTotalCounter)
    {
        float counterAmount = quantity;
        float speed = counterAmount / duration;
        long prevTime = Stopwatch.GetTimestamp();

        particles.Emit(duration, quantity);

        FinishSignal finishSignal = new FinishSignal();

        StartCoroutine(AnimateTotalCounter(particles.particleLifeTime, quantity, totalCounterIconTween, speed, updateTotalCounter, finishSignal));

        while (counterAmount > 0)
        {
            yield return null;

            long curTime = Stopwatch.GetTimestamp();
            counterAmount = Mathf.Max(0, counterAmount - (float)(curTime - prevTime) / Stopwatch.Frequency * speed);
            prevTime = curTime;
            label.text = counterAmount.ToString("f0");
        }

        label.text = "0";
        bonusTrophyTweenScale.PlayReverse();

        yield return this.WaitForFinishSignal(finishSignal);
    }

    private IEnumerator AnimateTotalCounter(float delay, int quantity, UITweener[] iconTween, float speed, Action<int> updateTotalCounter, FinishSignal finishSignal)
    {
        // Waits one particle lifetime so the total first increases when the particles arrive.
        yield return this.WaitForUnscaledSeconds(delay);
        EnableLoopTween(true, iconTween);

        // Starting at 1 adds the first trophy on the first frame; after that, one is added every
        // 1/speed seconds. For example, at 2.5 per second that is about every 0.4 s. Clamping to
        // the remaining quantity prevents overshoot, and the fractional part carries over between
        // frames.
        float counter = 1.0f;

        while (quantity > 0)
        {
            yield return null;
            counter = Mathf.Max(0, counter + RealTime.deltaTime * speed);
            int amountToAdd = Mathf.Clamp(Mathf.FloorToInt(counter), 0, quantity);

            if (amountToAdd > 0)
            {
                updateTotalCounter(amountToAdd);
                quantity -= amountToAdd;
                counter -= amountToAdd;
            }
        }

        EnableLoopTween(false, iconTween);

        finishSignal.Trigger();
    }

    /// <summary>
    /// While enabled, the tweens loop from factor 0. When disabled, Once lets the running cycle
    /// end; a tween that is already stopped is reset to factor 0.
    /// </summary>
    private static void EnableLoopTween(bool enable, params UITweener[] tweeners)
    {
        foreach (UITweener t in tweeners)
        {
            if (enable)
            {
                t.style = UITweener.Style.Loop;
                t.tweenFactor = 0.0f;
                t.PlayForward();
            }
            else
            {
                t.style = UITweener.Style.Once;
                if (!t.enabled)
                {
                    t.Sample(0, false);
                }
            }
        }
    }

    /// <summary>
    /// Restarts each tween from factor 0 for a single play.
    /// </summary>
    private static void PlayOnce(params UITweener[] tweeners)
    {
        foreach (UITweener t in tweeners)
        {
            t.style = UITweener.Style.Once;
            t.tweenFactor = 0;
            t.PlayForward();
        }
    }

    /// <summary>
    /// Passes every helper and best-time text, with digit and separator strings as format
    /// arguments, through MiscUtils.WarmupLabel on the label that will show it.
    /// </summary>
    public void WarmupLabels()
    {
        UILabel helperTextLabel = helperText.GetComponent<UILabel>();

        MiscUtils.WarmupLabel(helperTextLabel, Language.GetText(HelperTextVictory));
        MiscUtils.WarmupLabel(helperTextLabel, Language.GetText(HelperTextFinishFirst));
        MiscUtils.WarmupLabel(helperTextLabel, Language.GetText(HelperTextBeattime, "0123456789:."));
        MiscUtils.WarmupLabel(helperTextLabel, Language.GetText(HelperTextRacePosition, "0123456789"));
        MiscUtils.WarmupLabel(helperTextLabel, Language.GetText(HelperTextGlobalRanking, "0123456789"));
        MiscUtils.WarmupLabel(bestTimeLabel, Language.GetText(BestTimeTextNewRecord));
        MiscUtils.WarmupLabel(bestTimeLabel, Language.GetText(BestTimeTextRecord, "0123456789:."));
    }
}
