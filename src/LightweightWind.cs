/*
 * Draws drifting wind streaks as a single mesh of quads animated through material parameters.
 * Awake sets up a per-instance material from a lazily loaded, statically cached shader and builds
 * the mesh. RebuildMesh scatters particles in a unit box and pushes the travel range, size and
 * alpha to the material. Update advances two wrapping phases, movement along the area and a shared
 * rotation, and sends the rotation as sine and cosine. Wind sets length, width, density and speed
 * on these components and calls RebuildMesh.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

[RequireComponent(typeof(MeshFilter)), RequireComponent(typeof(MeshRenderer)), ExecuteInEditMode]
public class LightweightWind : MonoBehaviour
{
	private const int FadeMargin = 5;

	public bool rotated;
	public Texture2D particleImage;

	public float speed;
	public float rotationSpeed;

	public float length = 20;
	public float width = 3;

	public float particleDensity = 1;
	public float particleDensityMultiplier = 1;
	public Vector2 particleSize = new Vector2 (0.05f, 0.05f);
	[Range(0f, 1f)] public float particleAlpha = 1;

	private MeshRenderer cachedRenderer;
	private Material material;
	private float movementPhase;
	private float rotationPhase;

	// computed
	private float effectiveLength = 30; // we require a margin so the particles can fade in and out at the extremities
	private static Shader shader;

	// Fields to detect changes that require rebuilding the mesh
	private string previousMeshHash;

	private static Shader Shader
	{
		get
		{
			if (shader == null)
			{
				shader = Resources.Load<Shader> ("LightweightWindParticle");
			}
			return shader;
		}
	}

	[UsedImplicitly]
	void Awake()
	{
		if (cachedRenderer == null)
		{
			cachedRenderer = GetComponent<MeshRenderer> ();
		}

		if (material == null)
		{
			material = new Material (Shader) {mainTexture = particleImage};
			cachedRenderer.sharedMaterial = material;
		}

		RebuildMesh ();
	}

	[UsedImplicitly]
	void Update()
	{
		// Movement wraps to [0, 1) once per effectiveLength travelled, while rotation counts whole
		// turns: rotationSpeed 0.5 gives half a turn per second and wraps at 1.
		movementPhase += speed * Time.deltaTime / effectiveLength;
		movementPhase -= Mathf.FloorToInt (movementPhase);

		rotationPhase += rotationSpeed * Time.deltaTime;
		rotationPhase -= Mathf.FloorToInt (rotationPhase);

		// The angle is rotationPhase * 2π, so phase 0.25 sends sin 1 and cos 0.
		material.SetVector ("_MovementAndRotationPhase", new Vector4 (movementPhase,
			Mathf.Sin (rotationPhase * Mathf.PI * 2f),
			Mathf.Cos (rotationPhase * Mathf.PI * 2f)));
	}

	/// <summary>
	/// Rebuilds the mesh only if some parameter changed (length, width, particleDensity...)
	/// </summary>
	private void RebuildMeshIfNeeded()
	{
		// Rebuild key; particleSize, particleAlpha and rotated are absent from it, so changing
		// only those keeps the old mesh.
		string meshHash = this.length + "_" + this.width + "_" + this.particleDensity + "_" +
		                  this.particleDensityMultiplier;
		if (meshHash != previousMeshHash)
		{
			previousMeshHash = meshHash;
			RebuildMesh ();
		}
	}

	public void RebuildMesh()
	{
		effectiveLength = length + FadeMargin * 2;

		// The multiplier scales the count: width 3, effectiveLength 30, density 1 and multiplier
		// 0.5 give 45 quads, and the count stays at or below 5000.
		int particleCount = Math.Min (
			                    Mathf.RoundToInt (
				                    width * effectiveLength * particleDensity * particleDensityMultiplier
			                    ),
			                    5000 // Soft limit to how many particles can be rendered
		                    );

		Vector3[] vertices = new Vector3[particleCount * 4];
		Vector2[] uv = new Vector2[particleCount * 4];
		Vector2[] uv1 = new Vector2[particleCount * 4];
		int[] triangles = new int[particleCount * 6];

		for (int i = 0; i < particleCount; i++)
		{
			float particleOffsetX = Random.Range (0, 1f);
			float particleRotation = rotated
				? Random.Range (0, 2 * Mathf.PI) // random rotation
				: Mathf.PI / 2; // (on 360: pi/2 rotation)

			Vector2 sincos = new Vector2 (Mathf.Sin (particleRotation), Mathf.Cos (particleRotation));

			// One shared position per quad inside the unit box; the quad's corners differ only in
			// their uv1 values, and the sin/cos pair in uv sets its rotation.
			Vector3 vertex = new Vector3 (particleOffsetX, Random.Range (-0.5f, 0.5f), Random.Range (0f, 1f));

			vertices [i * 4] = vertex;
			vertices [i * 4 + 1] = vertex;
			vertices [i * 4 + 2] = vertex;
			vertices [i * 4 + 3] = vertex;

			uv [i * 4] = sincos;
			uv [i * 4 + 1] = sincos;
			uv [i * 4 + 2] = sincos;
			uv [i * 4 + 3] = sincos;

			uv1 [i * 4] = new Vector3 (0f, 0f);
			uv1 [i * 4 + 1] = new Vector3 (0f, 1f);
			uv1 [i * 4 + 2] = new Vector3 (1f, 1f);
			uv1 [i * 4 + 3] = new Vector3 (1f, 0f);

			triangles [i * 6] = i * 4;
			triangles [i * 6 + 1] = i * 4 + 1;
			triangles [i * 6 + 2] = i * 4 + 2;

			triangles [i * 6 + 3] = i * 4 + 2;
			triangles [i * 6 + 4] = i * 4 + 3;
			triangles [i * 6 + 5] = i * 4;
		}

		Mesh mesh = new Mesh
		{
			vertices = vertices,
			uv = uv,
			uv1 = uv1,
			triangles = triangles,
			bounds =
				new Bounds (new Vector3 (0, 0, length * 0.5f), new Vector3 (0f, width, effectiveLength))
		};

		GetComponent<MeshFilter> ().mesh = mesh;
		// The travel range runs from -5 to length + 5, so length 20 gives -5 to 25, with
		// half-width 1.5 for width 3. The w value is effectiveLength / 500 (0.06 here) only when
		// rotated, otherwise 0.
		material.SetVector ("_Positions", new Vector4 (-FadeMargin, length + FadeMargin, width * 0.5f,
				rotated ? effectiveLength / 500f : 0f)
		);
		material.SetVector ("_ParticleSize", new Vector4 (particleSize.x, particleSize.y));
		// Size and alpha are written only here, so changing them later needs another RebuildMesh.
		material.SetFloat ("_ParticleAlpha", particleAlpha);

		// Both phases restart with the new mesh.
		movementPhase = 0f;
		rotationPhase = 0f;
	}

	/// <summary>
	/// Editor outline of the streak area, open at the far end.
	/// </summary>
	public void OnDrawGizmos()
	{
		Vector3 pos = transform.position;
		Vector3 forward = transform.forward;
		Vector3 up = transform.up;
		Vector3 offsetHalfWidth = up * width * 0.5f;
		Vector3 offset = forward * length;

		Vector3 motionStart1 = pos + offsetHalfWidth;
		Vector3 motionStart2 = pos - offsetHalfWidth;
		Vector3 motionEnd1 = motionStart1 + offset;
		Vector3 motionEnd2 = motionStart2 + offset;

		Color color = Color.blue;
		Debug.DrawLine (motionStart2, motionStart1, color);
		Debug.DrawLine (motionStart2, motionEnd2, color);
		Debug.DrawLine (motionStart1, motionEnd1, color);
	}
}
