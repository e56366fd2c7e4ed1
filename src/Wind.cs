/*
 * Applies a directional wind zone to the player and drives its LightweightWind child visuals.
 * Start pushes length, width, density and speed into the children and rebuilds their meshes.
 * Update ramps the visual speed in and plays or fades the wind sound. FixedUpdate tests whether
 * the player is inside the zone, pushes it along or against the wind, and records itself on the
 * physics controller as the current headwind.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using PlayerPhysics;

[ExecuteInEditMode]
public class Wind : MonoBehaviour
{
	private const string WindSound = "Wind";

	public float length = 100.0f;
	public float screenOffset = 30.0f;
	public bool stopperWind = false;

	public float width = 10f;
	public float force = 100f;
	public float speed = 30f;
	public float particleRate = 1f;
	public float editorTestSpeed = 30f;

	private float currentWindAlpha = 0f;
	private LightweightWind[] lightweightWinds;
	private float currentSpeed = 0;

	PlayerPhysics.AbstractPhysicsController physicsController = null;

	private bool playerInWind = false;
	private bool soundPlaying = false;


	public void Start()
	{
		Reinitialize ();
	}

	public void Reinitialize()
	{
		currentSpeed = speed;
		InitializeParticleSystem ();
	}

	public void Update()
	{
		// Animates wind strength when wind becomes visible
		currentWindAlpha = Mathf.MoveTowards (currentWindAlpha, 1f, Time.deltaTime * 0.35f);
		// Alpha reaches 1 after about 2.9 s at 0.35 per second, so particle speed ramps from 0 to
		// currentSpeed. UpdateSpeed raises anything below 5, so alpha 0.1 with speed 30 gives 3,
		// which is sent as 5.
		UpdateSpeed (currentWindAlpha * currentSpeed, currentWindAlpha);

		if (this.playerInWind && SingletonManager.StateManager.Alive)
		{
			if (!this.soundPlaying)
			{
				this.soundPlaying = true;
				MasterAudio.PlaySoundAndForget (WindSound);
			}
		}
		else if (this.soundPlaying)
		{
			this.soundPlaying = false;
			// The sound fades over 4 s once the player leaves the zone or is no longer alive.
			MasterAudio.FadeOutAllOfSound(WindSound, 4.0f);
		}
	}

	public void FixedUpdate()
	{
		Bird bird = SingletonManager.Player;
		if (!bird)
		{
			return;
		}

		if (this.physicsController == null)
		{
			this.physicsController = bird.GetComponent<AbstractPhysicsController>();
		}

		Vector3 localPlayerPos = this.transform.InverseTransformPoint(bird.transform.position);

		float divide_Speed = 1.0f;
		if (this.stopperWind)
		{
			// The clamp avoids dividing by zero; with length 100 and z 25, a player facing
			// non-positive x gets four times the force.
			float distance = Mathf.Max(localPlayerPos.z, 0.0001f);
			bool playerVelocityPositive = bird.transform.right.x > 0.0f;
			if (distance < this.length && ! playerVelocityPositive)
				divide_Speed = this.length / distance;
		}

		// The zone test runs in local space: the y scale equals width, as set in
		// InitializeParticleSystem, so local y ±0.5 spans the full width, and z runs from 0 to
		// length.
		this.playerInWind = localPlayerPos.z > 0.0f && localPlayerPos.z < this.length && localPlayerPos.y > -0.5f && localPlayerPos.y < 0.5f;

		bool forwardWind = true;

		if (this.playerInWind)
		{
			Vector3 windDirection = this.transform.forward;
	
			float windInfluenceOnSpeed = Vector3.Dot(windDirection, bird.transform.right);

			forwardWind = windInfluenceOnSpeed >= 0.0f;

			float playerSpeed = Vector3.Dot(bird.rigidbody.velocity, windDirection);

			if ( forwardWind || this.stopperWind || SingletonManager.StateManager.gameSession.OutOfEnergy )
			{
				// Tailwind, stopper and out-of-energy cases push only while the player's speed
				// along the wind is below currentSpeed.
				if (playerSpeed < this.currentSpeed)
				{
					bird.rigidbody.AddForce(this.transform.forward * this.force * divide_Speed);
				}
			}
			else
			{
				float headwindForce = MathUtils.Map(-playerSpeed, 0f, 20f, 0.2f, 1f);

				if (physicsController.boostActive)
				{
					headwindForce *= 0.2f;
				}

				// The factor is 1 when facing straight into the wind and near 0 side-on. With
				// headwindForce 0.6 and factor 0.5, Lerp gives 0.8, so the force rises toward full
				// as the player turns away.
				float windInfluenceFactor = -windInfluenceOnSpeed;

				// headwind fades with the player direction
				headwindForce = Mathf.Lerp (headwindForce, 1f, 1f - windInfluenceFactor);

				bird.rigidbody.AddForce(this.transform.forward * this.force * divide_Speed * headwindForce);
			}

			// for envelope effect
			if (!forwardWind)
			{
				physicsController.currentHeadWind = this;
			}
		}

		// cleanup
		if (forwardWind && physicsController.currentHeadWind == this)
		{
			// forwardWind stays true when the player is outside the zone, so leaving it also
			// clears this wind as the current headwind.
			physicsController.currentHeadWind = null;
		}
	}

	private void InitializeParticleSystem()
	{
		this.transform.localScale = new Vector3(1, width, 1);

		if (lightweightWinds == null)
		{
			lightweightWinds = GetComponentsInChildren<LightweightWind> ();
		}

		if (lightweightWinds == null || lightweightWinds.Length == 0)
		{
			return;
		}
			
		UpdateSpeed (this.currentSpeed, 1.0f);
		foreach (var wind in lightweightWinds)
		{
			wind.length = length;
			wind.width = width;
			wind.particleDensity = particleRate;
			wind.RebuildMesh ();
		}
	}

	private void UpdateSpeed(float speed, float alpha)
	{
		var safeSpeed = Mathf.Max (speed, 5.0f);
		foreach (var wind in lightweightWinds)
		{
			wind.speed = safeSpeed;
		}
	}

	public void OnDrawGizmos()
	{
		Vector3 pos = transform.position;
		Vector3 up = transform.up;
		Vector3 forward = transform.forward;
		Vector3 offsetHalfWidth = up * width * 0.5f;
		Vector3 offset = forward * length;

		Vector3 motionStart1 = pos + offsetHalfWidth;
		Vector3 motionStart2 = pos - offsetHalfWidth;
		Vector3 motionEnd1 = motionStart1 + offset;
		Vector3 motionEnd2 = motionStart2 + offset;

		var color = Color.blue;
		Debug.DrawLine(motionStart2, motionStart1, color);
		Debug.DrawLine(motionStart2, motionEnd2, color);
		Debug.DrawLine(motionStart1, motionEnd1, color);
	}
}
