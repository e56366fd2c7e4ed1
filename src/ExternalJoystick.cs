using System;
using System.Collections;
using State;
using UnityEngine;

// A gamepad as the bird's controls: the stick or L1/R1 steer, X brakes, Start pauses, Circle uses the special skill.
// CheckForControllers runs as a coroutine and notices gamepads being plugged in and out.
public class ExternalJoystick
{
	private const float CheckInterval = 1f;

	public bool Connected { get; private set; }
	public bool PressingX { get; private set; }
	public bool PressingL1 { get; private set; }
	public bool PressingR1 { get; private set; }
	public float HorizontalAxis { get; private set; }

	public IEnumerator CheckForControllers()
	{
		while (true)
		{
			Connected = Array.Exists(Input.GetJoystickNames(), name => !string.IsNullOrEmpty(name));
			yield return new WaitForSeconds(CheckInterval);
		}
	}

	public void Update(StateManager stateManager)
	{
		HorizontalAxis = Input.GetAxis("Horizontal");
		PressingX = Input.GetKey(KeyCode.JoystickButton0);
		PressingL1 = Input.GetKey(KeyCode.JoystickButton4);
		PressingR1 = Input.GetKey(KeyCode.JoystickButton5);
		if (Input.GetKeyDown(KeyCode.JoystickButton7))
		{
			stateManager.TriggerEvent(GameEventType.Pause);
		}
		if (Input.GetKeyDown(KeyCode.JoystickButton1))
		{
			stateManager.TriggerEvent(GameEventType.UseSpecialPower);
		}
	}
}
