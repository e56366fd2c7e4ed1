// Stand-in for the game's Google Play Games sign-in helper (Play Games services are not available here): the local
// player (LocalPlayer.Id) is the Google Play account on this machine. Refresh signs in as that player unless the player
// signed out with Logout, which, as on a phone, holds until the game asks for a sign-in again by setting Enabled (kept
// in PlayerPrefs, so it outlasts a restart). Answers come at once. No sign-out happens outside the game here.
using System;
using UnityEngine;

namespace Connection
{
    public class PlayGameServicesHelper
    {
        public const string Platform = PlatformId.PlatformPlayGameServices;

        private const string EnabledKey = "PlayGameServicesHelper.Enabled";

        private bool loggedIn;

        public bool Enabled
        {
            get { return PlayerPrefs.GetInt(EnabledKey, 1) == 1; }
            set { PlayerPrefs.SetInt(EnabledKey, value ? 1 : 0); }
        }

        public bool IsLoggedIn
        {
            get { return loggedIn; }
        }

        public void SetLogoutHandler(Action onLogout)
        {
        }

        public void Refresh(Action<LoginInformation> success, Action failure)
        {
            loggedIn = Enabled && LocalPlayer.IsSet;
            if (!loggedIn)
            {
                failure.SafeInvoke();
                return;
            }
            success.SafeInvoke(new LoginInformation(PlatformId.PlayGameServices(LocalPlayer.Id, LocalPlayer.Id), LocalPlayer.NewToken()));
        }

        public void Logout()
        {
            loggedIn = false;
            Enabled = false;
        }

        public LazyImage GetUserImage(string id, bool persist)
        {
            return LazyImage.NoImage();
        }
    }
}
