using System;
using UnityEngine;

// A button in a dialog's contents that answers the dialog with its action (yes, no, never, or which profile to keep).
public class CommonAction : MonoBehaviour
{
	public enum Action
	{
		SelectCurrentProfile,
		SelectOtherProfile,
		Yes_OK,
		No_Cancel,
		Never
	}

	public Action action;

	void OnClick()
	{
		SingletonManager.StateManager.MenuManager.dialogs.ReceiveDialogEvent(
			(DialogManager.DialogEvent)Enum.Parse(typeof(DialogManager.DialogEvent), action.ToString()));
	}
}
