using UnityEngine;

// On the Facebook buttons and panels: they are shown only where Facebook can be used (signed in with it, or able to sign in).
public class FacebookElementEnabler : MonoBehaviour
{
	void Start()
	{
		gameObject.SetActive(FacebookAvailable());
	}

	public static bool FacebookAvailable()
	{
		Connection.AccountManager accountManager = SingletonManager.AccountManager;
		return accountManager.IsAuthenticatedViaFacebook || accountManager.CanConnectToFacebook;
	}
}
