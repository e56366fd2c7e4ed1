/*
 * Shows a character with a speech bubble and pages through a queue of text keys. ShowDialog chains
 * two tweens: the character tween, then the bubble scale tween, then the caller's callback. Each
 * click on the dialog button shows the next queued key and reports ShowNextMessage to the dialog
 * manager, or reports Close once the queue is empty. Subclasses supply the character setup and a
 * hook at each stage.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using UnityEngine;

public abstract class SpeechBubbleDialog : MonoBehaviour
{
	public UILabel messageLabel;
	public UIButton dialogButton;

	public TweenPosition charPositionTweener;
	public TweenScale bubbleScaleTweener;

	public TweenPosition charPositionTweenerBack;
	public TweenScale bubbleScaleTweenerBack;

	/// <summary>
	/// Filled by SetMessages; it already excludes the message currently on screen.
	/// </summary>
	private Queue<TextKey> messagesQueue;

	protected abstract void SetCharacter(SpeechCharacter character);
	protected abstract void OnStartShowing();
	protected abstract void OnBubbleStartShowing();
	protected abstract void OnBubbleFinishedShowing();
	protected abstract void OnBubbleFinishedClosing();
	protected abstract void OnShowNextMessage();

	private void Awake()
	{
		// Clearing first leaves ShowNextMessage as the only click handler.
		dialogButton.onClick.Clear();
		dialogButton.onClick.Add(new EventDelegate(ShowNextMessage));
	}

	public void SetMessages(IEnumerable<TextKey> messages, SpeechCharacter character)
	{
		// The first key is shown immediately. Queue.Dequeue throws on an empty queue, so messages
		// needs at least one entry.
		messagesQueue = new Queue<TextKey>(messages);
		messageLabel.GetComponent<TextHandler>().Key = messagesQueue.Dequeue();
		SetCharacter(character);
	}

	public void ShowNextMessage()
	{
		if (messagesQueue != null && messagesQueue.Count > 0) {
			messageLabel.GetComponent<TextHandler>().Key = messagesQueue.Dequeue();
			SingletonManager.StateManager.MenuManager.dialogs.ReceiveDialogEvent(DialogManager.DialogEvent.ShowNextMessage);
			OnShowNextMessage();
		} else {
			SingletonManager.StateManager.MenuManager.dialogs.ReceiveDialogEvent(DialogManager.DialogEvent.Close);
		}
	}

	public void ShowDialog(Action onFinished)
	{
		// Resetting and clearing onFinished lets ShowDialog run again without stacking handlers
		// from earlier calls.
		charPositionTweener.ResetToBeginning();
		charPositionTweener.onFinished.Clear();

		bubbleScaleTweener.ResetToBeginning();
		bubbleScaleTweener.onFinished.Clear();

		charPositionTweener.onFinished.Add(new EventDelegate( () => {
			OnBubbleStartShowing();
			bubbleScaleTweener.PlayForward();
		}));

		bubbleScaleTweener.onFinished.Add(new EventDelegate( () => {
			OnBubbleFinishedShowing();
			// Update collider of page turner button: fixes that it stays in "touched" state when next message is shown.
			dialogButton.collider.enabled = false;
			dialogButton.collider.enabled = true;
			onFinished.SafeInvoke();
		}));

		OnStartShowing();
		charPositionTweener.PlayForward();
		gameObject.SetActive(true);
	}

	public Coroutine CloseDialogAnimated()
	{
		return StartCoroutine(CloseDialog());
	}

	private IEnumerator CloseDialog()
	{
		// The back tweeners are reset and disabled so neither plays before its PlayForward below.
		// The bubble shrinks first, then OnBubbleFinishedClosing runs, then the character tween
		// plays.
		bubbleScaleTweenerBack.ResetToBeginning();
		bubbleScaleTweenerBack.enabled = false;

		charPositionTweenerBack.ResetToBeginning();
		charPositionTweenerBack.enabled = false;

		bubbleScaleTweenerBack.PlayForward();
		yield return this.WaitWhileScriptActive(bubbleScaleTweenerBack);

		OnBubbleFinishedClosing();

		charPositionTweenerBack.PlayForward();
		yield return this.WaitWhileScriptActive(charPositionTweenerBack);
	}
}
