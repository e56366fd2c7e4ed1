/*
 * Static helpers for surface vertices (a point with a normal): nearest-vertex search, building
 * vertices from a point list with neighbour-based normals, drawing them as debug lines, and
 * measuring polyline length.
 */
using Generation;
using System.Collections.Generic;
using UnityEngine;

public class SurfaceVertexUtils
{
	public static float DistanceFromPoint(Vector2 position, List<SurfaceVertex> vertices, int samplingIncrement)
	{
		return Vector2.Distance(NearestVertex(position, vertices, samplingIncrement).point, position);
	}
	
	public static SurfaceVertex NearestVertex(Vector2 position, List<SurfaceVertex> vertices, int samplingIncrement)
	{
		// Returned unchanged when there are no vertices to search.
		SurfaceVertex nearest = SurfaceVertex.zero;
		
		// On non-initialized worlds there is not yet surfaces
		if (vertices == null || vertices.Count == 0)
		{
			return nearest;
		}

		//Find the closest vertex to the position
		float bestDist = float.MaxValue;
		
		// Only every samplingIncrement-th vertex is checked, starting at index 0: with 3 it tests
		// 0, 3, 6 and so on. It must be positive; 0 would never advance.
		for (int i = 0; i < vertices.Count; i += samplingIncrement)
		{
			SurfaceVertex v = vertices[i];
			float dist = v.DistanceTo(position);
			if (dist < bestDist)
			{
				bestDist = dist;
				nearest = v;
			}
		}
		
		return nearest;
	}
	
	// points to SurfaceVertices
	public static List<SurfaceVertex> VectorToSurfaceVertex(List<Vector2> points)
	{
		// Treats the points as a closed loop: the last point precedes the first and the first
		// follows the last. An empty list throws on indexing.
		return VectorToSurfaceVertex(points[points.Count-1], points[0], points);
	}
	
	public static List<SurfaceVertex> VectorToSurfaceVertex(Vector2 beforeFirst, Vector2 afterLast, List<Vector2> points)
	{
		Vector2 p0 = beforeFirst;
		Vector2 p1 = points[0];
		
		List<SurfaceVertex> vertices = new List<SurfaceVertex>();
		
		for (int i = 0; i < points.Count; i++)
		{
			var p2 = i == points.Count-1 ? afterLast : points[i+1];
			
			// The normal comes from the previous and next points, not the point itself: for points
			// A, B, C, B's normal uses A and C.
			var normal = VectorHelpers.VertexNormal2Way(p0, p2);
			
			vertices.Add(new SurfaceVertex(p1, normal));
			
			// Shifts the three-point window forward by one.
			p0 = p1;
			p1 = p2;
		}
		
		return vertices;
	}

	public static void DebugDraw(IList<SurfaceVertex> vertices, Color color, bool close)
	{
		var first = true;
		var pv0 = SurfaceVertex.zero;

		if (close)
		{
			first = false;
			// When closed, the last vertex seeds the previous point so an edge from last to first
			// is drawn.
			pv0 = vertices[vertices.Count-1];
		}
		
		foreach (SurfaceVertex v in vertices)
		{
			if (first)
			{
				first = false;
				// In an open draw the first vertex has no predecessor, so only its half-unit
				// normal is drawn.
				Debug.DrawLine(v.point, v.point + (Vector2)v.normal * 0.5f, Color.white);
			}
			else
			{
				Debug.DrawLine(pv0.point, v.point, color);
				Debug.DrawLine(v.point, v.point + (Vector2)v.normal * 0.5f, Color.white);
			}
			pv0 = v;
		}
	}

	public static float TotalDistance(List<SurfaceVertex> vertices)
	{
		float totalDistance = 0;
		SurfaceVertex prevVertex = SurfaceVertex.zero;
		bool first = true;
		// Open polyline with no closing segment: (0,0), (3,4), (3,10) gives 5 + 6 = 11; zero or
		// one vertex gives 0.
		foreach (SurfaceVertex vertex in vertices)
		{
			if (first)
			{
				first = false;
				prevVertex = vertex;
				continue;
			}

			totalDistance += (vertex.point - prevVertex.point).magnitude;
			prevVertex = vertex;
		}

		return totalDistance;
	}
}
