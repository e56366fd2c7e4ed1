/// <summary>
/// Bit flags for tree types; Simple is the lowest bit, value 1.
/// </summary>
[System.Flags]
public enum TreeTypeMask
{
	Simple = 1
}
