// Chance settings of an area's legacy item kinds; nothing reads them.
[System.Serializable]
public class ProbabilisticParameters
{
}
