// Stand-in for the game's Facebook sign-in helper (the Facebook SDK is not available here): never initialized,
// never logged in; login and refresh answer through their failure callbacks.
using System;

namespace Connection
{
    public class FacebookHelper
    {
        public const string Platform = PlatformId.PlatformFacebook;

        public bool IsInitialized
        {
            get { return false; }
        }

        public bool IsLoggedIn
        {
            get { return false; }
        }

        public void Initialize()
        {
        }

        public void Login(Action<LoginInformation> success, Action failure)
        {
            failure.SafeInvoke();
        }

        public void Refresh(Action<LoginInformation> success, Action failure)
        {
            failure.SafeInvoke();
        }

        public void Logout()
        {
        }

        public void InviteFriends(Action success)
        {
        }

        public LazyImage GetUserImage(string id, bool persist)
        {
            return LazyImage.NoImage();
        }
    }
}
