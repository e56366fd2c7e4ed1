// Part of the sign-in stand-ins (no counterpart in the game): the setting of who is signed in on this machine. Google
// Play Games and Facebook sign in as the one local player that Id names, with Id as the account's id and name; when Id
// is null or empty, no one can sign in.
using System;

namespace Connection
{
    public static class LocalPlayer
    {
        public static string Id { get; set; } = "player1";

        internal static bool IsSet
        {
            get { return !string.IsNullOrEmpty(Id); }
        }

        // The game server stand-in takes any token; a new one for every sign-in.
        internal static string NewToken()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
