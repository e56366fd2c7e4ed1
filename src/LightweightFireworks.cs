/*
 * Plays a one-shot firework burst drawn as a single mesh of quads; the material's shader moves
 * them using a normalized time. RebuildMesh gives each quad a random direction and speed, stored
 * in the second UV channel. It also sets up a copy of the material with tint, scale and lifetime.
 * Trigger schedules the sound after initialDelay, sets the time to minus the delay and hides the
 * renderer. Update advances real time, shows the renderer and plays the scale tween once the time
 * reaches zero, and calls the callback once when the duration ends.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class LightweightFireworks : MonoBehaviour
{
	public float initialDelay;

	public int numberOfParticles = 20;

	public float duration = 1f;

	public float particleSpeedMax = 100f;

	public float particleScale = 5f;

	public Color tint = Color.white;

	public Material material;

	public int renderQueue = 3000;

	[SoundGroup]
	public string explosionSound;

	/// <summary>
	/// Seconds since the burst started: negative during the delay and clamped to duration.
	/// </summary>
	private float simulationTime;

	private Material activeMaterial;

	private MeshRenderer cachedRenderer;

	private System.Action onFinished;

	private bool finished;

	private bool started;

	[ContextMenu("Rebuild Mesh")]
	private void Awake()
	{
		cachedRenderer = GetComponent<MeshRenderer>();
		RebuildMesh();
	}

    public void Trigger(System.Action onFinished = null)
	{
		var delay = initialDelay;
		MasterAudio.PlaySoundAndForget(explosionSound, 1f, null, delay);
		// For example, with a delay of 0.5 the time starts at -0.5, so the burst appears after 0.5
		// s of real time.
		simulationTime = -initialDelay;
		cachedRenderer.enabled = false;
		this.onFinished = onFinished;
		finished = false;
		started = false;
	}

	private void Update()
	{
		if (finished)
			return;
		// At the end the shader time is set to 1, and the callback is cleared so it runs once per
		// Trigger.
		if (simulationTime >= duration)
		{
			finished = true;
			activeMaterial.SetFloat("_SimulationTime", 1f);
			if (onFinished != null)
			{
				onFinished();
				onFinished = null;
			}
			return;
		}
		// A missing material causes a rebuild; if it is still missing, this frame is skipped.
		if (activeMaterial == null)
			RebuildMesh();
		if (activeMaterial == null)
			return;
		if (simulationTime >= 0f)
		{
			if (!started)
			{
				PlayStartEffect();
				cachedRenderer.enabled = true;
				started = true;
			}
			// Normalized from 0 to 1; for example, 0.25 s into a 1 s burst gives 0.25.
			activeMaterial.SetFloat("_SimulationTime", simulationTime / duration);
		}
		// The clamp lets a following frame reach the end branch exactly.
		simulationTime = Mathf.Min(duration, simulationTime + RealTime.deltaTime);
	}

	public void RebuildMesh()
	{
		var mesh = new Mesh();
		// Each particle has four vertices and six indices; for example, 20 particles give 80
		// vertices and 120 indices.
		Vector3[] vertices = new Vector3[numberOfParticles * 4];
		Vector2[] initialUVs = new Vector2[numberOfParticles * 4];
		Vector2[] velocities = new Vector2[numberOfParticles * 4];
		int[] triangles = new int[numberOfParticles * 6];
		for (int i = 0; i < numberOfParticles; ++i)
		{
			float angle = Random.Range(0.0f, 2.0f * Mathf.PI);
			float sinAngle = Mathf.Sin(angle);
			float cosAngle = Mathf.Cos(angle);

			// The corners (±1, ±1) rotated by the particle's angle: a 2-unit square centred on the
			// origin.
			vertices[i * 4 + 0] = new Vector3(-cosAngle + sinAngle, -sinAngle - cosAngle, 0.0f);
			vertices[i * 4 + 1] = new Vector3(cosAngle + sinAngle, sinAngle - cosAngle, 0.0f);
			vertices[i * 4 + 2] = new Vector3(cosAngle - sinAngle, sinAngle + cosAngle, 0.0f);
			vertices[i * 4 + 3] = new Vector3(-cosAngle - sinAngle, -sinAngle + cosAngle, 0.0f);

			initialUVs[i * 4 + 0] = new Vector2(0.0f, 0.0f);
			initialUVs[i * 4 + 1] = new Vector2(1.0f, 0.0f);
			initialUVs[i * 4 + 2] = new Vector2(1.0f, 1.0f);
			initialUVs[i * 4 + 3] = new Vector2(0.0f, 1.0f);

			// The speed is uniform between zero and the maximum along the angle's direction. All
			// four corners share it, so each quad moves as one piece.
			float particleSpeed = Random.Range(0, particleSpeedMax);
			var particleVelocity = new Vector2(cosAngle, sinAngle) * particleSpeed;

			velocities[i * 4 + 0] = particleVelocity;
			velocities[i * 4 + 1] = particleVelocity;
			velocities[i * 4 + 2] = particleVelocity;
			velocities[i * 4 + 3] = particleVelocity;

			// Two triangles per quad: 0-1-2 and 2-3-0.
			triangles[i * 6 + 0] = i * 4 + 0;
			triangles[i * 6 + 1] = i * 4 + 1;
			triangles[i * 6 + 2] = i * 4 + 2;
			triangles[i * 6 + 3] = i * 4 + 2;
			triangles[i * 6 + 4] = i * 4 + 3;
			triangles[i * 6 + 5] = i * 4 + 0;
		}

		mesh.vertices = vertices;
		mesh.uv = initialUVs;
		mesh.uv1 = velocities;
		mesh.triangles = triangles;

		GetComponent<MeshFilter>().mesh = mesh;

		// Each rebuild creates a new material instance, so these per-instance values leave the
		// assigned material unchanged.
		activeMaterial = new Material(material);
		cachedRenderer.material = activeMaterial;

		activeMaterial.SetColor("_Color", tint);
		activeMaterial.SetFloat("_ParticleScale", particleScale);
		activeMaterial.SetFloat("_LifeTime", duration);
		activeMaterial.renderQueue = renderQueue;
	}

    private void PlayStartEffect()
	{
		TweenScale tweenScale = GetComponentInChildren<TweenScale>();
		if(tweenScale == null) return;
		// Resetting the factor to zero makes the tween restart from its beginning.
		tweenScale.tweenFactor =0;
		tweenScale.PlayForward();
	}
}
