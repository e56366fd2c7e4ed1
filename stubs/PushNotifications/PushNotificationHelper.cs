// Stand-in for the game's remote push notification helper (no push service is available here): never gets a
// device token, so there is nothing to register, refresh or update.
public class PushNotificationHelper
{
    public void RequestNotificationPermission()
    {
    }

    public void UpdateAsNeeded()
    {
    }

    public void Refresh()
    {
    }
}
