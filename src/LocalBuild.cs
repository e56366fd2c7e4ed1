// What the version label shows for a build made on this machine (a build server would generate this file).
public static class LocalBuild
{
	public const string Description = "1.5.1722 local";
}
