using UnityEngine;

// A dialog that only shows a title and a message.
public class TextBox : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel messageLabel;

	public void SetMessage(TextKey title, TextKey message)
	{
		titleLabel.GetComponent<TextHandler>().Key = title;
		messageLabel.GetComponent<TextHandler>().Key = message;
	}
}
