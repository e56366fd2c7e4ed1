// TouchArea names DialogManager's nested DialogType enum without its class; this gives that name the one value it uses.
public static class DialogType
{
	public const DialogManager.DialogType None = DialogManager.DialogType.None;
}
