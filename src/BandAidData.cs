using System;

// Extra values of a hand-placed item, e.g. a wind's length and height or a zone's radius.
[Serializable]
public class BandAidData
{
	public int intValue;
	public float floatValue;
}
