using PlayerPhysics;
using UnityEngine;

// Animates the bird from its flight: the ragdoll pose blends between flapping and gliding by effort, the head and
// eyes turn with the steering, and the eyelashes follow the eyes. EmergencyStop plays the braking pose a moment.
public class AnimationController : MonoBehaviour
{
	public GameObject lashesUp;
	public GameObject lashesDown;
	public string flyAnimation = "Fly";
	public string glideAnimation = "Glide";
	public string emergencyStopAnimation = "EmergencyStop";
	public float blendSeconds = 0.3f;
	public float emergencyStopSeconds = 0.6f;
	public float maximumHeadAngle = 40f;

	private AbstractPhysicsController controller;
	private RagdollAnimationDrive drive;
	private LookAtController lookAt;
	private EyeModifier eyes;
	private float emergencyStopTimeLeft;

	private void Start()
	{
		controller = GetComponent<AbstractPhysicsController>();
		drive = GetComponentInChildren<RagdollAnimationDrive>();
		lookAt = GetComponent<LookAtController>();
		eyes = GetComponent<EyeModifier>();
	}

	private void Update()
	{
		if (controller == null)
		{
			return;
		}
		float input = controller.CurrentInputHorizontal;
		if (lookAt != null)
		{
			lookAt.UpdateHeadLookAt(-input * maximumHeadAngle);
		}
		if (eyes != null)
		{
			eyes.UpdateLookDirection(Mathf.Abs(input) < 0.3f ? 0f : Mathf.Sign(input));
		}
		if (drive != null)
		{
			emergencyStopTimeLeft -= Time.deltaTime;
			drive.BlendToAnim(emergencyStopTimeLeft > 0f ? emergencyStopAnimation : controller.effort > 0f ? flyAnimation : glideAnimation, blendSeconds);
		}
	}

	public void EmergencyStop()
	{
		emergencyStopTimeLeft = emergencyStopSeconds;
	}

	public void LashesUp()
	{
		SetLashes(true);
	}

	public void LashesDown()
	{
		SetLashes(false);
	}

	private void SetLashes(bool up)
	{
		if (lashesUp != null)
		{
			lashesUp.SetActive(up);
		}
		if (lashesDown != null)
		{
			lashesDown.SetActive(!up);
		}
	}
}
