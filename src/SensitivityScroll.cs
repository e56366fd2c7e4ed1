/*
 * Keeps a scroll bar in step with the saved sensitivity setting, mapping the bar's 0 to 1 value to
 * whole steps of 0.25.
 */
using UnityEngine;

public class SensitivityScroll : MonoBehaviour
{
    const float stepSize = .25f;

    UIScrollBar sensitivityScroll;
    
    int currentStep;
    int previousStep = -1;

    void Start()
    {
        currentStep = SingletonManager.Settings.Sensitivity;
        sensitivityScroll = GetComponent<UIScrollBar>();
        // A setting of 3, for example, puts the bar at 0.75.
        sensitivityScroll.value = currentStep * stepSize;
        EventDelegate.Add(sensitivityScroll.onChange, OnValueChanged);
    }

    void OnValueChanged()
    {
        // Rounds up, so a value of 0.3 gives 1.2 and step 2. Starting previousStep at -1 makes the
        // first change always count.
        currentStep = Mathf.CeilToInt(sensitivityScroll.value / stepSize);
        if (currentStep != previousStep)
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("TapUIButton");
            SingletonManager.Settings.SetSensitivity(currentStep);
            if (SingletonManager.StateManager.StateId == State.StateId.Paused)
                SingletonManager.Player.physicsController.UpdateSensitivity();
        }

        previousStep = currentStep;
    }
}
