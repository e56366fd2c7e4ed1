// Stand-in for the game's Game Center sign-in helper (Game Center is not available here, as on Android): never logged
// in; refresh answers through its failure callback at once.
using System;

namespace Connection
{
    public class GameCenterHelper
    {
        public const string Platform = PlatformId.PlatformGameCenter;

        public bool IsLoggedIn
        {
            get { return false; }
        }

        public void SetLogoutHandler(Action onLogout)
        {
        }

        public void ResetFailureFlag()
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
