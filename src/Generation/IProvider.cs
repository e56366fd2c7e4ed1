/*
 * Contract for segment-indexed generators: ensure a segment is generated, check whether it is
 * available, remove the first segment, and declare extra dependency providers along with whether
 * they need the next segment.
 */
using System;

namespace Generation
{
	public interface IProvider {
		void RemoveFirstSegment();
		void AddExtraDependencies(IProvider[] extraDependencies);
		bool EnsureGenerated(int segmentIndex);

		Type GetDataType();
		void DebugDraw(int index);
		bool EnsureNextSegmentForExtraDependencies { get; }
		IProvider[] ExtraDependencies { get; }
		bool IsSegmentAvailable(int segmentIndex);
	}
}
