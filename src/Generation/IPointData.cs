/*
 * Exposes a sequence of ProviderPoint values through the Points property.
 */
using System.Collections.Generic;

namespace Generation
{
	public interface IPointData
	{
		IEnumerable<ProviderPoint> Points { get; }
	}
}
