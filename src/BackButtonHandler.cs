using UnityEngine;

// Put on the close/back button of a panel or dialog: the back key (StateManager.Update) clicks the handler whose
// panel is in front.
public class BackButtonHandler : MonoBehaviour
{
	public void OnBackButtonPressed()
	{
		SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}
}
