/*
 * Renders snow as one mesh of quads whose animation is driven by material parameters. Awake
 * creates a per-instance material from a lazily loaded, shared shader and then builds the mesh.
 * RebuildMesh scatters particles in a unit box and pushes area, size and color to the material.
 * Update only advances a wrapping movement phase and the object's world offset, so the mesh is not
 * rebuilt per frame.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

[RequireComponent(typeof(MeshFilter)), RequireComponent(typeof(MeshRenderer)), ExecuteInEditMode]
public class LightweightSnow : MonoBehaviour
{
	private const int FadeMargin = 5;

	public bool rotated;
	public Texture2D particleImage;

	public float speed;

	public float length = 20;
	public float width = 3;

	public float particleDensity = 1;
	public Vector2 particleSize = new Vector2 (0.05f, 0.05f);
	public Range particleSizeRandomMultiplier = new Range (1f, 1f);

	public Color particleColor = Color.white;

	private MeshRenderer cachedRenderer;
	private Material material;
	private float movementPhase;

	// computed
	private float effectiveLength = 30; // we require a margin so the particles can fade in and out at the extremities
	private static Shader shader;

	// Fields to detect changes that require rebuilding the mesh
	private string previousMeshHash;

	private static Shader Shader
	{
		get
		{
			// Loaded once and shared by all instances; if the resource is missing, the load is
			// retried on every access.
			if (shader == null)
			{
				shader = Resources.Load<Shader> ("LightweightSnowParticle");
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

		// The material is created once per instance; RebuildMesh writes to it, so it must exist
		// before that call.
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
		// The phase is a fraction of one full pass: speed 10 over effectiveLength 30 adds 0.333
		// per second. Subtracting the floor wraps it into [0, 1), so 1.03 becomes 0.03 and -0.02
		// becomes 0.98.
		movementPhase += speed * Time.deltaTime / effectiveLength;
		movementPhase -= Mathf.FloorToInt (movementPhase);

		// The world position is expressed along the object's local left and down axes; only its z
		// and y parts reach the material, and w stays 0.
		Vector3 translation = transform.InverseTransformDirection (Vector3.left) * transform.position.x +
			transform.InverseTransformDirection (Vector3.down) * transform.position.y;

		this.material.SetVector ("_MovementPhaseAndOffset",
			new Vector4 (movementPhase, translation.z, translation.y));
	}

	/// <summary>
	/// Rebuilds the mesh only if some parameter changed (length, width, particleDensity...)
	/// </summary>
	private void RebuildMeshIfNeeded()
	{
		// The key joins every input that shapes the mesh; particleColor is not part of it, so a
		// color change alone does not rebuild.
		string meshHash = this.length + "_" + this.width + "_" + this.particleDensity + "_" + this.particleSize + "_" +
		                  this.particleSizeRandomMultiplier;
		if (meshHash != previousMeshHash)
		{
			previousMeshHash = meshHash;
			RebuildMesh ();
		}
	}

	public void RebuildMesh()
	{
		effectiveLength = length + FadeMargin * 2;

		// Particle count scales with area: width 3 * effectiveLength 30 * density 1 gives 90
		// quads, capped at 5000.
		int particleCount = Math.Min (
			                    Mathf.RoundToInt (width * effectiveLength * particleDensity),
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

			// All four corners of a quad share this position in a unit box (x and z in [0, 1], y
			// in [-0.5, 0.5]). The uv channel carries the rotation's sine and cosine, and uv1
			// marks the corner.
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
		material.SetVector ("_AreaAndParticleSize",
			new Vector4 (length, width * 0.5f, particleSize.x, particleSize.y));
		material.SetVector ("_ParticleSizeMinMaxMultiplier",
			new Vector4 (particleSizeRandomMultiplier.minimum, particleSizeRandomMultiplier.maximum));
		material.SetColor ("_ParticleColor", particleColor);

		movementPhase = 0f;
	}

	/// <summary>
	/// Outlines the area in the editor: the start edge across width and the two edges running
	/// length along forward; the far end is left open.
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
