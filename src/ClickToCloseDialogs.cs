using UnityEngine;

// On the dialog dimmer and close buttons: a click closes the dialog, unless the dialog makes the user choose (then this is disabled).
public class ClickToCloseDialogs : MonoBehaviour
{
	void OnClick()
	{
		if (enabled)
			SingletonManager.StateManager.MenuManager.dialogs.ReceiveDialogEvent(DialogManager.DialogEvent.Close);
	}
}
