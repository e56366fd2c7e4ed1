/*
 * Kinds of path: Ground, Island or Custom.
 */
namespace Generation
{
	public enum PathType
	{
		Ground,
		Island,
		Custom,
	}
}
