/*
 * Shows queued text prompts one at a time on a UILabel. Each prompt fades in, holds, fades out,
 * then pauses before the next one starts. Update runs a state machine over the head of the queue,
 * EnqueueMessage appends to the queue, StopCurrentPromt cuts the head's hold short, and Restart
 * drops everything. Start creates the queue and caches the components, so the public methods work
 * only after it has run.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;

public class PromptText : MonoBehaviour
{
    [UsedImplicitly]
    private void Start()
    {
        label = GetComponent<UILabel>();
        textHandler = GetComponent<TextHandler>();
        messageQueue = new List<Message>();

        label.enabled = false;
        state = State.Off;
    }

    public void EnqueueMessage(TextKey textKey,
        Color color,
        int size = DefaultSize,
        float duration = DefaultDuration,
        float fadeInTime = DefaultFadeInTime,
        float fadeOutTime = DefaultFadeOutTime)
    {
        Message m = new Message
        {
            textKey = textKey,
            color = color,
            size = size,
            duration = duration,
            fadeInTime = fadeInTime,
            fadeOutTime = fadeOutTime
        };

        messageQueue.Add(m);
    }

    /// <summary>
    /// Message is a class, so zeroing duration changes the queued entry itself. In On, the state
    /// machine moves to FadeOut on the next frame. During FadeIn, the hold becomes zero once the
    /// fade completes. Fade-out and the transition are not shortened.
    /// </summary>
    public void StopCurrentPromt()
    {
        if (messageQueue.Count > 0)
        {
            Message m = messageQueue[0];
            m.duration = 0.0f;
        }
    }

    public void Restart()
    {
        label.enabled = false;
        // Resetting to Off means the next enqueued message starts from its own setup step, even if
        // a fade was in progress.
        messageQueue.Clear();
        state = State.Off;
    }

    [UsedImplicitly]
    private void Update()
    {
        UpdateLabel();
    }

    private void UpdateLabel()
    {
        if (messageQueue.Count > 0)
        {
            Message m = messageQueue[0];
            // Uses scaled Time.time, so prompts stop advancing while the time scale is zero.
            float elapsedTimeSinceEnteringState = Time.time - stateStartedTime;

            switch (state)
            {
                // Setup takes one whole frame: the label is enabled at alpha 0, and the fade
                // starts counting from here.
                case State.Off:
                    label.text = string.Empty;
                    label.color = m.color;
                    label.fontSize = m.size;
                    textHandler.Key = m.textKey;
                    label.alpha = 0.0f;
                    label.enabled = true;
                    stateStartedTime = Time.time;
                    state = State.FadeIn;
                    break;
                case State.FadeIn:
                    // Lerp clamps its factor to 0..1, so alpha rises to the message colour's own
                    // alpha. For example, 0.15 s into a 0.3 s fade with colour alpha 1 gives 0.5.
                    float fadeInAlpha = Mathf.Lerp(0.0f, m.color.a, elapsedTimeSinceEnteringState / m.fadeInTime);
                    label.alpha = fadeInAlpha;

                    if (elapsedTimeSinceEnteringState >= m.fadeInTime)
                    {
                        state = State.On;
                        stateStartedTime = Time.time;
                    }
                    break;
                case State.On:
                    if (elapsedTimeSinceEnteringState >= m.duration)
                    {
                        state = State.FadeOut;
                        stateStartedTime = Time.time;
                    }
                    break;
                case State.FadeOut:
                    // Mirrors the fade-in. At 0.25 s of a 0.5 s fade with colour alpha 1, alpha is
                    // 0.5.
                    float fadeOutAlpha = Mathf.Lerp(m.color.a, 0.0f, elapsedTimeSinceEnteringState / m.fadeOutTime);
                    label.alpha = fadeOutAlpha;

                    if (elapsedTimeSinceEnteringState >= m.fadeOutTime)
                    {
                        label.enabled = false;
                        state = State.Transition;
                        stateStartedTime = Time.time;
                    }
                    break;
                // The label stays hidden for TransitionTime before the head is removed. This gap
                // separates consecutive prompts.
                case State.Transition:
                    if (elapsedTimeSinceEnteringState >= TransitionTime)
                    {
                        messageQueue.RemoveAt(0);
                        state = State.Off;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// A reference type, so StopCurrentPromt can edit the entry that is already queued.
    /// </summary>
    private class Message
    {
        public TextKey textKey;
        public Color color;
        public int size;
        public float duration;
        public float fadeInTime;
        public float fadeOutTime;
    }

    private enum State
    {
        Off,
        FadeIn,
        On,
        FadeOut,
        Transition,
    }

    /// <summary>
    /// Defaults used by EnqueueMessage: font size in label units, and durations in seconds of
    /// scaled time.
    /// </summary>
    private const int DefaultSize = 42;
    private const float DefaultDuration = 3f;
    private const float DefaultFadeInTime = 0.3f;
    private const float DefaultFadeOutTime = 0.5f;
    private const float TransitionTime = 0.5f;
    private float stateStartedTime;
    private UILabel label;
    private TextHandler textHandler;
    private List<Message> messageQueue;
    private State state;
}
