/*
 * An IProvider that also returns its data, of covariant type T, for each segment index.
 */
namespace Generation
{
	public interface IDataProvider<out T> : IProvider
	{
		T DataFor(int segmentIndex);
	}
}
