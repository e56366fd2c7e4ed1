// Stand-in for the game's Facebook sign-in helper (the Facebook SDK is not available here): the local player
// (LocalPlayer.Id) is the Facebook account on this machine. Login signs in as that player; Refresh signs in again only
// while an earlier login holds, as the SDK's saved access token would (kept in PlayerPrefs, so it outlasts a restart);
// Logout ends it. Answers come at once. There are no friends to invite and no pictures.
using System;
using UnityEngine;

namespace Connection
{
    public class FacebookHelper
    {
        public const string Platform = PlatformId.PlatformFacebook;

        private const string LoggedInKey = "FacebookHelper.LoggedIn";

        private bool initialized;

        public bool IsInitialized
        {
            get { return initialized; }
        }

        public bool IsLoggedIn
        {
            get { return PlayerPrefs.GetInt(LoggedInKey, 0) == 1 && LocalPlayer.IsSet; }
        }

        public void Initialize()
        {
            initialized = true;
        }

        public void Login(Action<LoginInformation> success, Action failure)
        {
            if (!LocalPlayer.IsSet)
            {
                failure.SafeInvoke();
                return;
            }
            PlayerPrefs.SetInt(LoggedInKey, 1);
            success.SafeInvoke(CurrentLogin());
        }

        public void Refresh(Action<LoginInformation> success, Action failure)
        {
            if (!IsLoggedIn)
            {
                failure.SafeInvoke();
                return;
            }
            success.SafeInvoke(CurrentLogin());
        }

        public void Logout()
        {
            PlayerPrefs.SetInt(LoggedInKey, 0);
        }

        public void InviteFriends(Action success)
        {
        }

        public LazyImage GetUserImage(string id, bool persist)
        {
            return LazyImage.NoImage();
        }

        private static LoginInformation CurrentLogin()
        {
            return new LoginInformation(PlatformId.Facebook(LocalPlayer.Id, LocalPlayer.Id), LocalPlayer.NewToken());
        }
    }
}
