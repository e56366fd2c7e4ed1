// Stand-in for the CookiesEnabler helper that FyberSDKManager calls (not available here): accepting cookies does nothing.
public static class CookiesEnabler
{
    public static void AcceptCookies()
    {
    }
}
