/*
 * Fills in a small dialog's title and message keys, and places the message at y 22 when the dialog
 * has buttons or at y −10 when it has none.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
[RequireComponent(typeof(UITweener))]
[RequireComponent(typeof(TweenAlpha))]
[RequireComponent(typeof(TweenScale))]
public class SmallDialog : MonoBehaviour
{
    public UILabel messageLabel;
    public UILabel titleLabel;

    public void SetMessage(TextKey title, TextKey message, bool containsButtons)
    {
        messageLabel.GetComponent<TextHandler>().Key = message;
        titleLabel.GetComponent<TextHandler>().Key = title;
        messageLabel.transform.localPosition = containsButtons ? Vector3.up * 22f : Vector3.up * -10f;
    }
}
