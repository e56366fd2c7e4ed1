// Stand-in for the game's Google Play Games sign-in helper (Play Games services are not available here): never
// logged in; refresh answers through its failure callback.
using System;

namespace Connection
{
    public class PlayGameServicesHelper
    {
        public const string Platform = PlatformId.PlatformPlayGameServices;

        public bool Enabled { get; set; }

        public bool IsLoggedIn
        {
            get { return false; }
        }

        public void SetLogoutHandler(Action onLogout)
        {
        }

        public void Refresh(Action<LoginInformation> success, Action failure)
        {
            failure.SafeInvoke();
        }

        public void Logout()
        {
        }

        public LazyImage GetUserImage(string id, bool persist)
        {
            return LazyImage.NoImage();
        }
    }
}
