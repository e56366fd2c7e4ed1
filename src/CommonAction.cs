using UnityEngine;

// A button in a dialog's contents that answers the dialog with its action (e.g. which profile to keep).
public class CommonAction : MonoBehaviour
{
	public enum Action
	{
		SelectCurrentProfile,
		SelectOtherProfile
	}

	public Action action;

	void OnClick()
	{
		SingletonManager.StateManager.MenuManager.dialogs.ReceiveDialogEvent(action == Action.SelectCurrentProfile
			? DialogManager.DialogEvent.SelectCurrentProfile
			: DialogManager.DialogEvent.SelectOtherProfile);
	}
}
