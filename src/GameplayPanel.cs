/*
 * Controls the gameplay HUD. It plays the pause button's scale tween on pause and unpause, shows
 * or hides the bars, and puts the special power button under the left or right anchor that the
 * settings choose. It also forwards tutorial messages to the joystick tutorial and shows the brake
 * tutorial panel with a time shift.
 */
using UnityEngine;

public class GameplayPanel : MonoBehaviour
{
    public GameObject pauseButton;
    public GameObject energyBar;
    public GameObject targetBar;
    public GameObject timeCounter;
    public GameplayGoals goals;
    public GameObject brakeTutorialPanel;
    public Transform specialSkillLeftPosition;
    public Transform specialSkillRightPosition;

    public SpecialPowerButton specialPowerButton;

    public JoystickTutorial joystickTutorial;

    public UISprite visualJoystick;

    private Vector3 leftPosition;
    private Vector3 rightPosition;

    /// <summary>
    /// Starts at the enum default, so if the setting equals that default the first
    /// SetSpecialSkillPosition returns early and the button keeps its scene parent.
    /// </summary>
    private UIScreenPosition specialSkillPosition;

    public void OnEnable()
    {
        // Skips setup when the panel is enabled before the singletons exist.
        if (!SingletonManager.Initialized)
        {
            return;
        }

        OnUnpause();
        SetSpecialSkillPosition(SingletonManager.Settings.SpecialSkillPosition);
    }

    private void OnDisable()
    {
        brakeTutorialPanel.SetActive(false);
    }

    public void OnPause()
    {
        TweenScale buttonScale = pauseButton.GetComponent<TweenScale>();
        // OnPause runs the scale tween from 1 back to 0, and OnUnpause runs it from 0 forward.
        buttonScale.tweenFactor = 1;
        buttonScale.PlayReverse();
    }

    public void OnUnpause()
    {
        TweenScale buttonScale = pauseButton.GetComponent<TweenScale>();
        buttonScale.tweenFactor = 0;
        buttonScale.PlayForward();
    }

    public void EnableUI(bool enable)
    {
        pauseButton.SetActive(enable);
        energyBar.SetActive(enable);
        targetBar.SetActive(enable);
    }

    public void SetSpecialSkillPosition(UIScreenPosition newPosition)
    {
        if (specialSkillPosition == newPosition)
        {
            return;
        }
        specialSkillPosition = newPosition;
        if (specialSkillPosition == UIScreenPosition.Left)
        {
            specialPowerButton.transform.parent = specialSkillLeftPosition;
        }
        else
        {
            specialPowerButton.transform.parent = specialSkillRightPosition;
        }
        // Zero local position puts the button exactly on the chosen anchor transform.
        specialPowerButton.transform.localPosition = Vector3.zero;
    }

    public void WarmupTutorialMessages(System.Collections.Generic.IEnumerable<TextKey> mainMessages, System.Collections.Generic.IEnumerable<TextKey> subMessages)
    {
        joystickTutorial.WarmupMainMessages(mainMessages);
        joystickTutorial.WarmupSubMessages(subMessages);
    }

    public void ShowBrakeTutorial(bool show)
    {
        brakeTutorialPanel.SetActive(show);
        // Showing shifts time to 0.0001 rather than 0; hiding shifts it back to 1.
        SingletonManager.TimeManager.ShiftTime(show ? 0.0001f : 1, 0.5f);
    }
}
