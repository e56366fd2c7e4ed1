/*
 * Shows one modal dialog at a time, choosing among a text box, small and big panels, a feedback
 * panel and three speech bubbles, and tracks the open one in the current* properties and
 * currentDialogDelegate. The Show methods fill a panel and call ShowDialog, which hides the other
 * panels and activates this object. Any event except ShowNextMessage closes the dialog: contents
 * are destroyed, state is reset, the closing event goes to the delegate and the next queued dialog
 * is shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DialogManager : MonoBehaviour
{
	public enum DialogEvent
	{
		Yes_OK,
		No_Cancel,
		Never,
		Close,
		ShowNextMessage,
		SelectCurrentProfile,
		SelectOtherProfile,
		Yes = Yes_OK,
	}

	public enum DialogId
	{
		None,
		Default,
		ProfileChooser,
		EnterShop,
		InvertControls,
		YesNo,
		OK,
		GiveFeedback,
	}

	public enum DialogType
	{
		None,
		SpeechBubbleLeft,
		SpeechBubbleRight,
		MadRooster,
		Small,
		Big,
		TextBox,
		GiveFeedback,
	}

	/// <summary>
	/// Resources paths of content prefabs per dialog id; None and Default have no entry, so
	/// GetDialogContentsPrefab logs an error and returns null for them.
	/// </summary>
	private static readonly Dictionary<DialogId, string> DialogResources = new Dictionary<DialogId, string> {
		{ DialogId.GiveFeedback, "UI/GiveFeedback" },
		{ DialogId.ProfileChooser, "UI/ProfileChooserContent" },
		{ DialogId.EnterShop, "UI/EnterShopButton" },
		{ DialogId.InvertControls, "UI/InvertControlsButtons" },
		{ DialogId.YesNo, "UI/DialogYesNo" },
		{ DialogId.OK, "UI/DialogOK" },
	};

	public DialogType currentDialogType { get; private set; }

	public DialogId currentDialogId { get; private set; }

	public bool currentForceUser { get; private set ; }

	public GameObject textBox;
	public GameObject smallDialog;
	public GameObject smallDialogAnchor;
	public GameObject smallDialogXButton;
	public GameObject bigDialog;
	public GameObject bigDialogAnchor;
	public GameObject giveFeedbackDialog;
	public SpeechBubbleFriends speechDialogFriendsLeft;
	public SpeechBubbleFriends speechDialogFriendsRight;
	public SpeechBubbleEvil speechDialogRooster;
	public GameObject dialogDimmer;

	/// <summary>
	/// Receives the event that closed the dialog, and ShowNextMessage events without closing; when
	/// null, no one is told.
	/// </summary>
	protected DialogDelegate currentDialogDelegate;

	private List<GameObject> uiPrefabContent = new List<GameObject>();
	private DialogEvent pendingDialogEvent;
	/// <summary>
	/// Gate for ReceiveDialogEvent: cleared while a dialog closes, set at once for panel dialogs,
	/// and for speech bubbles set only when the bubble calls EnableInput.
	/// </summary>
	private bool receivingEvents;
	private Queue<PendingDialog> pendingDialogs = new Queue<PendingDialog>();

	public delegate void DialogDelegate(DialogEvent dialogEvent);

	public void CloseDialogs()
	{
		// Clearing the gate first means clicks during the closing animation can neither close the
		// dialog again nor overwrite the stored event.
		receivingEvents = false;

		this.StartCoroutineIfActive(CloseDialogsAnimated());
	}

	/// <summary>
	/// Speech bubbles play their closing animation before the real close, while panel dialogs go
	/// straight to ReallyCloseDialogs.
	/// </summary>
	private IEnumerator CloseDialogsAnimated()
	{
		if (currentDialogType == DialogType.SpeechBubbleLeft)
		{
			yield return speechDialogFriendsLeft.CloseDialogAnimated();
		}
		else if (currentDialogType == DialogType.SpeechBubbleRight)
		{
			yield return speechDialogFriendsRight.CloseDialogAnimated();
		}
		else if (currentDialogType == DialogType.MadRooster)
		{
			yield return speechDialogRooster.CloseDialogAnimated();
		}

		ReallyCloseDialogs();
	}

	private void ShowNextPendingDialog()
	{
		if (pendingDialogs.Count > 0)
		{
			pendingDialogs.Dequeue().Show(this);
		}
	}

	/// <summary>
	/// State is reset before the delegate runs, so the delegate sees no open dialog and may open a
	/// new one; Cleanup then keeps this object active because currentDialogType is no longer None.
	/// </summary>
	private void ReallyCloseDialogs()
	{
		if (uiPrefabContent != null)
		{
			DestroyDialogContents();
		}

		speechDialogFriendsLeft.DisableDialog();
		speechDialogFriendsRight.DisableDialog();

		currentDialogType = DialogType.None;
		currentDialogId = DialogId.None;

		if (currentDialogDelegate != null)
		{
			currentDialogDelegate(pendingDialogEvent);
		}

		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(Cleanup());
		}

		ShowNextPendingDialog();
	}

	public void InstantReset()
	{
		if (uiPrefabContent != null)
		{
			DestroyDialogContents();
		}

		pendingDialogs.Clear();

		currentDialogType = DialogType.None;
		currentDialogId = DialogId.None;
		gameObject.SetActive(false);

		HideAllDialogTypes();
	}

	/// <summary>
	/// Deactivates every panel except the one matching currentDialogType, so callers set that field
	/// first to leave the intended panel alone.
	/// </summary>
	private void HideAllDialogTypes()
	{
		HideDialogIfNotCurrent(DialogType.Small, smallDialog);
		HideDialogIfNotCurrent(DialogType.Big, bigDialog);
		HideDialogIfNotCurrent(DialogType.SpeechBubbleLeft, speechDialogFriendsLeft.gameObject);
		HideDialogIfNotCurrent(DialogType.SpeechBubbleRight, speechDialogFriendsRight.gameObject);
		HideDialogIfNotCurrent(DialogType.MadRooster, speechDialogRooster.gameObject);
		HideDialogIfNotCurrent(DialogType.TextBox, textBox);
		HideDialogIfNotCurrent(DialogType.GiveFeedback, giveFeedbackDialog);
	}

	private void HideDialogIfNotCurrent(DialogType type, GameObject dialogGameObject)
	{
		if (currentDialogType != type)
		{
			dialogGameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Waits a frame so that a dialog opened by the close delegate or by the queue has set
	/// currentDialogType; the whole object is deactivated only if none did.
	/// </summary>
	private IEnumerator Cleanup()
	{
		yield return null;
		if (currentDialogType == DialogType.None)
		{
			gameObject.SetActive(false);
		}
		HideAllDialogTypes();
	}

	/// <summary>
	/// While the profile chooser is open, the request is queued instead. If the chooser is
	/// requested over another dialog, that dialog is queued to return after it. forceUser turns off
	/// click-to-close on the dimmer and the X button.
	/// </summary>
	private void ShowDialog(DialogType type, DialogId dialogId, DialogDelegate dialogDelegate, bool forceUser)
	{
		if (currentDialogId == DialogId.ProfileChooser)
		{
			pendingDialogs.Enqueue(new PendingDialog(type, dialogId, dialogDelegate, forceUser));
			return;
		}

		if(currentDialogId != DialogId.None && dialogId == DialogId.ProfileChooser)
		{
			pendingDialogs.Enqueue(new PendingDialog(currentDialogType, currentDialogId, currentDialogDelegate, currentForceUser));
		}

		currentDialogDelegate = dialogDelegate;
		currentDialogType = type;
		currentDialogId = dialogId;
		currentForceUser = forceUser;

		HideAllDialogTypes();
		gameObject.SetActive(true);
		dialogDimmer.GetComponent<ClickToCloseDialogs>().enabled = !forceUser;
		smallDialogXButton.GetComponent<ClickToCloseDialogs>().enabled = !forceUser;

		// Panel types accept events at once; speech bubbles pass EnableInput as a callback, so
		// input stays blocked until the bubble invokes it.
		switch (type)
		{
			case DialogType.TextBox:
				textBox.SetActive(true);
				receivingEvents = true;
				break;
			case DialogType.Small:
				smallDialog.SetActive(true);
				receivingEvents = true;
				break;
			case DialogType.Big:
				bigDialog.SetActive(true);
				receivingEvents = true;
				break;
			case DialogType.GiveFeedback:
				giveFeedbackDialog.SetActive(true);
				receivingEvents = true;
				break;
			case DialogType.SpeechBubbleLeft:
				speechDialogFriendsLeft.ShowDialog(EnableInput);
				speechDialogFriendsLeft.EnableCharacter();
				break;
			case DialogType.SpeechBubbleRight:
				speechDialogFriendsRight.ShowDialog(EnableInput);
				speechDialogFriendsRight.EnableCharacter();
				break;
			case DialogType.MadRooster:
				speechDialogRooster.ShowDialog(EnableInput);
				break;
		}
	}

	public static GameObject GetDialogContentsPrefab(DialogId dialogId)
	{
		string path = string.Empty;
		if (DialogResources.TryGetValue(dialogId, out path))
		{
			return Resources.Load<GameObject>(path);
		}

		Debug.LogError("Unknown dialog id " + dialogId);
		return null;
	}

	/// <summary>
	/// Previous contents are destroyed first. Only Big and Small get content, parented under their
	/// anchor; other types and a null prefab return null.
	/// </summary>
	public GameObject CreateDialog(DialogType dialogType, GameObject contentsPrefab = null)
	{
		if (uiPrefabContent != null)
		{
			DestroyDialogContents();
		}

		switch (dialogType)
		{
			case DialogType.Big:
				return InstantianteContents(contentsPrefab, bigDialogAnchor);
			case DialogType.Small:
				return InstantianteContents(contentsPrefab, smallDialogAnchor);
			default:
				return null;
		}
	}

	private GameObject InstantianteContents(GameObject contentsPrefab, GameObject parent)
	{
		if (contentsPrefab == null)
		{
			return null;
		}
		// The clone is spawned at the anchor, then reparented with unit scale and zero local
		// offset, so it sits at the anchor's origin whatever transform the prefab was saved with.
		var clone = Instantiate(contentsPrefab, parent.transform.position, Quaternion.identity) as GameObject;
		clone.transform.parent = parent.transform;
		clone.transform.localScale = Vector3.one;
		clone.transform.localPosition = Vector3.zero;
		uiPrefabContent.Add(clone);
		return clone;
	}

	public void WarmupSpeechDialogLabel(params TextKey[] messages)
	{
		foreach (TextKey key in messages)
		{
			MiscUtils.WarmupLabel(speechDialogFriendsLeft.messageLabel, Language.GetText(key));
		}
	}

	/// <summary>
	/// EvilDoctor always uses the rooster bubble and ignores screenPosition. Every speech dialog
	/// passes forceUser true, which disables the ClickToCloseDialogs components on the dimmer and
	/// the X button.
	/// </summary>
	public void ShowSimpleSpeechDialog(SpeechCharacter character, UIScreenPosition screenPosition, DialogDelegate dialogDelegate, params TextKey[] messages)
	{
		if (character == SpeechCharacter.EvilDoctor)
		{
			speechDialogRooster.SetMessages(messages, character);
			ShowDialog(DialogType.MadRooster, DialogId.OK, dialogDelegate, true);
			return;
		}

		if (screenPosition == UIScreenPosition.Left)
		{
			speechDialogFriendsLeft.SetMessages(messages, character);
			ShowDialog(DialogType.SpeechBubbleLeft, DialogId.OK, dialogDelegate, true);
		}
		else
		{
			speechDialogFriendsRight.SetMessages(messages, character);
			ShowDialog(DialogType.SpeechBubbleRight, DialogId.OK, dialogDelegate, true);
		}
	}

	public void ShowSmallDialog(TextKey message, TextKey title, DialogId dialogId, int width = 520, int height = 360, DialogDelegate dialogDelegate = null, bool forceUser = false)
	{
		// The request is queued as a closure with the same arguments before CreateDialog runs,
		// because CreateDialog destroys whatever contents are currently instantiated.
		if (currentDialogId == DialogId.ProfileChooser)
		{
			pendingDialogs.Enqueue(new PendingDialog(() => ShowSmallDialog(message, title, dialogId, width, height, dialogDelegate, forceUser)));
			return;
		}

		CreateDialog(DialogType.Small, dialogId != DialogId.Default ? GetDialogContentsPrefab(dialogId) : null);

		smallDialog.GetComponent<SmallDialog>().SetMessage(title, message, dialogId != DialogId.Default);
		smallDialog.GetComponent<UIWidget>().SetDimensions(width, height);
		smallDialog.GetComponent<BoxCollider>().size = new Vector3(width, height, 0);

		// Offsets the anchor by half the height change from 360: height 460 gives (460-360)>>1 =
		// 50, so the anchor sits 50 units down; height 300 gives -30, so it sits 30 up.
		smallDialogAnchor.transform.localPosition = Vector3.down * ((height - 360) >> 1);

		ShowDialog(DialogType.Small, dialogId, dialogDelegate, forceUser);
	}

	public void ShowTextBox(TextKey message, TextKey title)
	{
		textBox.GetComponent<TextBox>().SetMessage(title, message);
		ShowDialog(DialogType.TextBox, DialogId.None, null, false);
	}

	public void ShowFeedbackDialog(DialogDelegate dialogDelegate)
	{
		ShowDialog(DialogType.GiveFeedback, DialogId.GiveFeedback, dialogDelegate, false);
	}

	public void ShowBigDialog(TextKey title, DialogId dialogId, DialogDelegate dialogDelegate = null, bool forceUser = false)
	{
		// InitDialog is sent only after ShowDialog has activated the panel, and
		// DontRequireReceiver lets contents without that method pass silently.
		var contents = CreateDialog(DialogType.Big, dialogId != DialogId.Default ? GetDialogContentsPrefab(dialogId) : null);
		bigDialog.GetComponent<BigDialog>().SetTitle(title);
		ShowDialog(DialogType.Big, dialogId, dialogDelegate, forceUser);
		if (contents != null)
		{
			contents.SendMessage("InitDialog", SendMessageOptions.DontRequireReceiver);
		}
	}

	public void DestroyDialogContents()
	{
		foreach (var content in uiPrefabContent)
		{
			Destroy(content);
		}
	}

	/// <summary>
	/// ShowNextMessage goes straight to the delegate and keeps the dialog open. Any other event is
	/// stored, closes the dialog and reaches the delegate afterwards from ReallyCloseDialogs.
	/// </summary>
	public void ReceiveDialogEvent(DialogEvent dialogEvent)
	{
		if (!receivingEvents)
		{
			return;
		}
		pendingDialogEvent = dialogEvent;

		if (dialogEvent == DialogEvent.ShowNextMessage)
		{
			if (currentDialogDelegate != null)
				currentDialogDelegate(pendingDialogEvent);
		}
		else
		{
			CloseDialogs();
		}
	}

	public void EnableInput()
	{
		receivingEvents = true;
	}

	public void CloseIfActive(DialogId dialogId)
	{
		if (currentDialogId == dialogId)
		{
			if (SingletonManager.debug)
			{
				Debug.Log("Forcefully closing " + dialogId);
			}
			ReceiveDialogEvent(DialogEvent.Close);
		}
	}

	/// <summary>
	/// A queued request that Show replays: the stored action if one was given, otherwise ShowDialog
	/// with the saved type, id, delegate and forceUser.
	/// </summary>
	private class PendingDialog
	{
		private DialogType type;
		private DialogId id;
		private DialogDelegate dialogDelegate;
		private bool forceUser;
		private System.Action showAction;

		public PendingDialog(System.Action showAction)
		{
			this.showAction = showAction;
		}

		public PendingDialog(DialogType type, DialogId id, DialogDelegate dialogDelegate, bool forceUser)
		{
			this.type = type;
			this.id = id;
			this.dialogDelegate = dialogDelegate;
			this.forceUser = forceUser;
		}

		public void Show(DialogManager dialogManager)
		{
			if (showAction != null)
			{
				showAction();
				return;
			}
			dialogManager.ShowDialog(type, id, dialogDelegate, forceUser);
		}
	}
}
