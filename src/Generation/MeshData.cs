using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Generation {
	/// <summary>
	/// Mesh output for one segment, with one Shape for each non-null vertex list from the shape
	/// provider.
	/// </summary>
	public class MeshData {
		public Shape[] shapes;
		public Func<Vector3[]> getPrevVertices;
		public Func<Vector3[]> getNextVertices;

		public class Mesh {
			public Vector3 origo;
			public Vector3[] vertices;
			public Vector3[] collisionVertices;
			/// <summary>First UV set, usually maps texture onto a surface</summary>
			public Vector2[] uvs;
			/// <summary>Second UV set, often used for lightmaps but optional in most cases</summary>
			public Vector2[] uvs2;
			public int[] triangles;
			public Color32[] colors;
			public float referencePoint;
		}

		/// <summary>
		/// Each shape keeps its surface, surface fog and wall as separate meshes.
		/// </summary>
		public class Shape {
			public Mesh surface;
			public Mesh surfaceFog;
			public Mesh wall;

		}
	}

	public class CeilingMeshData : MeshData {
	}

	public class GroundMeshData : MeshData {
	}

	public class IslandMeshData : MeshData {
	}
}
