/*
 * Offers 2D geometry helpers: two point-in-triangle tests that check whether P lies on the same
 * side of all three edges by comparing signed cross products, and a test of a path's winding
 * direction.
 */
using System.Collections.Generic;
using UnityEngine;

public class Delauney 
{
	public static List<int> Triangulate(List<Vector2> shapePoints)
	{
		return null;
	}

	static bool IntersectsTriangle(Vector2 A, Vector2 B , Vector2 C, Vector2 P)
	{
		bool  b1, b2, b3;

	    b1 = Sign(P, A, B) < 0.0f;
	    b2 = Sign(P, B, C) < 0.0f;
	    b3 = Sign(P, C, A) < 0.0f;

	    return ((b1 == b2) && (b2 == b3));
	}

	public static bool IntersectsTriangle2(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
	{
		float d1 = (A.x - P.x) * (B.y - P.y) - (B.x - P.x) * (A.y - P.y);
		float d2 = (B.x - P.x) * (C.y - P.y) - (C.x - P.x) * (B.y - P.y);
		float d3 = (C.x - P.x) * (A.y - P.y) - (A.x - P.x) * (C.y - P.y);

		float sign2 = Mathf.Sign(d2);
		return Mathf.Sign(d1) == sign2 && sign2 == Mathf.Sign(d3);
	}

	public static float Sign(Vector2 p1, Vector2 p2, Vector2 p3) 
	{
		return (p1.x - p3.x) * (p2.y - p3.y) - (p2.x - p3.x) * (p1.y - p3.y);
	}

	public static bool ClockwisePath(List<Vector2> P)
	{
		bool r = false;

		// calc area
		double d = 0;
		// Sums (x2 - x1) * (y2 + y1) over consecutive pairs; a positive total means clockwise with
		// y up. A closing edge counts only if the last point repeats the first.
		for(int i = 0;i < P.Count-1;i++)
		{
			d += (P[i+1].x - P[i].x) * (P[i+1].y + P[i].y);
		}
		r = d > 0 ? true : false;

		return r;
	}
}
