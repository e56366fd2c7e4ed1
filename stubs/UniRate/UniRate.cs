// Stand-in for the UniRate plug-in (not available here): it never asks for a rating.
public class UniRate
{
    public static readonly UniRate Instance = new UniRate();

    public void LogEvent(bool canPromptForRating)
    {
    }

    public bool ShouldPromptForRating()
    {
        return false;
    }

    public void PromptIfNetworkAvailable()
    {
    }
}
