/*
 * Toggle for which side of the screen the special-skill button sits on: toggled means right,
 * untoggled means left.
 */
using JetBrains.Annotations;
using UnityEngine;

public class SpecialSkillSettingsButton : ToggleButton
{
    protected override bool InitialState()
    {
        return SingletonManager.Settings.SpecialSkillPosition == UIScreenPosition.Right;
    }

    void OnEnable()
    {
        // Reread on each enable so a change made elsewhere shows without animation.
        toggled = InitialState();
        UpdateView(true);
    }

    protected override void Toggle()
    {
        toggled = !toggled;
        UIScreenPosition position = toggled ? UIScreenPosition.Right : UIScreenPosition.Left;
        SingletonManager.Settings.SetSpecialSkillPosition(position);
        // Applied to the live gameplay panel as well as saved.
        SingletonManager.StateManager.MenuManager.gameplayPanel.SetSpecialSkillPosition(position);

        UpdateView(false);
    }
}
