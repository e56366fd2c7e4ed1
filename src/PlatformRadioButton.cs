/*
 * One option in a three-way account choice of Facebook, Google Play or none, identified by
 * platformId. Initialize picks the label key. A click starts the matching login, or logs out of
 * every platform for the "Connected" option. UpdateState shows the check mark when the current
 * login's platform matches this option, or, for "Connected", when there is no login. A login can
 * finish after the click, so the connectionStateChanged subscription refreshes the mark again when
 * the state changes.
 */
using JetBrains.Annotations;
using UnityEngine;

public class PlatformRadioButton : MonoBehaviour
{
    public UISprite checkedSprite;
    public TextHandler platformTextHandler;
    public string platformId;

    void Start()
    {
        State.Messenger.connectionStateChanged += UpdateState;
    }

    void OnDestroy()
    {
        State.Messenger.connectionStateChanged -= UpdateState;
    }

    void Awake()
    {
        // Lets a button whose platformId is set in the scene initialize itself; PlatformSelector
        // instead calls Initialize right after instantiating.
        if (!string.IsNullOrEmpty(platformId))
            Initialize(platformId);
    }

    public void Initialize(string platform)
    {
        platformId = platform;

        // An unrecognised id leaves the label key unchanged.
        switch (platform)
        {
            case "Facebook":
                platformTextHandler.Key = new TextKey("settings.facebook.label");
                break;
            case "GooglePlay":
                platformTextHandler.Key = new TextKey("settings.googleplay.label");
                break;
            case "Connected":
                platformTextHandler.Key = new TextKey("settings.cloudconnection.none");
                break;
        }

        UpdateState();
    }

    void OnClick()
    {
        switch (platformId)
        {
            case "Facebook":
                if (SingletonManager.AccountManager.CanConnectToFacebook)
                    SingletonManager.AccountManager.FacebookLogin();
                break;
            case "GooglePlay":
                if (SingletonManager.AccountManager.CanConnectToPlayServices)
                    SingletonManager.AccountManager.PlayGameServicesLogin();
                break;
            case "Connected":
                SingletonManager.AccountManager.LogoutFromAllPlatforms();
                break;
        }

        UpdateState();
    }

    void UpdateState()
    {
        if (platformId == "Connected")
        {
            checkedSprite.enabled = SingletonManager.AccountManager.CurrentLogin == null;
        }
        else
        {
            checkedSprite.enabled = SingletonManager.AccountManager.CurrentLogin != null && 
                                    SingletonManager.AccountManager.CurrentLogin.platform == platformId;
        }
    }
}
