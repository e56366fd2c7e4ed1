using UnityEngine;

// A settings button with two states, each with its colour and text; a click asks the subclass to toggle.
public abstract class ToggleButton : MonoBehaviour
{
	public UIWidget button;
	public UILabel label;
	public Color toggledColor;
	public Color untoggledColor;
	public string toggledTextKey;
	public string untoggledTextKey;

	protected bool toggled;

	protected abstract bool InitialState();

	protected abstract void Toggle();

	void Start()
	{
		toggled = InitialState();
		UpdateView(true);
	}

	void OnClick()
	{
		Toggle();
	}

	protected virtual void UpdateView(bool instant)
	{
		button.color = toggled ? toggledColor : untoggledColor;
		label.GetComponent<TextHandler>().Key = new TextKey(toggled ? toggledTextKey : untoggledTextKey);
	}
}
