/*
 * Google Play sign-in toggle built on ToggleButton. Toggled means authenticated through Play Game
 * Services, and an untoggled button also tells a linked account apart from a never-linked one.
 * Toggle only starts the login or logout. toggled and linked are refreshed when
 * connectionStateChanged fires, and UpdateView then redraws the button.
 */
using JetBrains.Annotations;
using UnityEngine;

public class PlaySettingsButton : ToggleButton
{
    public Color toggledColorShadow;
    public Color untoggledColorShadow;

    public string notLinkedTextKey;
    public Color notLinkedColor;
    public Color notLinkedShadow;
    bool linked;

    protected override bool InitialState()
    {
        // Subscribes here rather than in a Unity callback; OnDestroy removes the handler.
        State.Messenger.connectionStateChanged += OnConnectionStateChanged;
        linked = SingletonManager.AccountManager.IsLinkedToPlatform("GooglePlay");
        return SingletonManager.AccountManager.IsAuthenticatedViaPlayGameServices;
    }

    void OnConnectionStateChanged()
    {
        toggled = SingletonManager.AccountManager.IsAuthenticatedViaPlayGameServices;
        linked = SingletonManager.AccountManager.IsLinkedToPlatform("GooglePlay");
        UpdateView(true);
    }

    protected override void Toggle()
    {
        if (!toggled)
        {
            SingletonManager.AccountManager.PlayGameServicesLogin();
        }
        else
        {
            SingletonManager.AccountManager.PlayGameServicesLogout();
        }
    }

    protected override void UpdateView(bool instant)
    {
        // There are three looks: signed in, signed out but linked, and not linked, each with its
        // own colour, shadow and text key.
        if (toggled)
        {
            // A signed-in button stays clickable so the player can always log out.
            GetComponent<ButtonDisabler>().Enable();
            button.color = toggledColor;
            label.effectColor = toggledColorShadow;
            label.GetComponent<TextHandler>().Key = new TextKey(toggledTextKey);
        }
        else
        {
            if (linked)
            {
                button.color = untoggledColor;
                label.effectColor = untoggledColorShadow;
                label.GetComponent<TextHandler>().Key = new TextKey(untoggledTextKey);
            }
            else
            {
                button.color = notLinkedColor;
                label.effectColor = notLinkedShadow;
                label.GetComponent<TextHandler>().Key = new TextKey(notLinkedTextKey);
            }

            // When signed out, the button is disabled while a Play Services connection is not
            // possible.
            if (SingletonManager.AccountManager.CanConnectToPlayServices)
            {
                GetComponent<ButtonDisabler>().Enable();
            }
            else
            {
                GetComponent<ButtonDisabler>().Disable();
            }
        }
    }

    [UsedImplicitly]
    void OnDestroy()
    {
        State.Messenger.connectionStateChanged -= OnConnectionStateChanged;
    }
}
