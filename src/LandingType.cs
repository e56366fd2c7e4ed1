/// <summary>
/// A kind of landing; no named values are declared here.
/// </summary>
public enum LandingType
{
}
