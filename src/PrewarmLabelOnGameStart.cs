using UnityEngine;

// On a label whose text does not change: its glyphs are prepared when a run starts, so its first showing does not stall.
public class PrewarmLabelOnGameStart : MonoBehaviour
{
	public void Prewarm()
	{
		UILabel label = GetComponent<UILabel>();
		TextHandler handler = GetComponent<TextHandler>();
		MiscUtils.WarmupLabel(label, handler == null ? label.text : Language.GetText(handler.Key ?? new TextKey(handler.id ?? string.Empty)));
	}
}
