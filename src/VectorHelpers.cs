using System;
using UnityEngine;

public static class VectorHelpers
{
	// The angle of the vector from +x, in radians.
	public static float Angle(Vector2 vector)
	{
		return (float)Math.Atan2(vector.y, vector.x);
	}

	// The normal at a vertex from its two neighbours: the left side of the direction previous -> next.
	public static Vector2 VertexNormal2Way(Vector2 previous, Vector2 next)
	{
		Vector2 direction = (next - previous).normalized;
		return new Vector2(-direction.y, direction.x);
	}
}
