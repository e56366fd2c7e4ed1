/*
 * For each segment index, supplies optimised vertex lists and the shape bounds, and it also
 * reports its ShapeType.
 */
using System.Collections.Generic;
using static MeshHelpers;
using UnityEngine;

namespace Generation
{
	public interface IShapeProvider
	{
		List<IList<SurfaceVertex>> GetOptimisedVertexData(int segmentIndex);
		ShapeType GetShapeType();
		Bounds GetShapeBounds(int segmentIndex);
	}
}
