// Stand-in for Unity's Social API: the local user is not signed in; Authenticate calls back false in the
// next frame, or true if a test (never the game) has set SocialTestHook.AuthenticateSucceeds = true.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
        void Authenticate(Action<bool, string> callback);
    }

    public static class SocialTestHook
    {
        public static bool AuthenticateSucceeds;
    }

    internal sealed class LocalUser : ILocalUser
    {
        public string userName { get { return authenticated ? "Player" : ""; } }
        public string id { get { return authenticated ? "1000" : "0"; } }
        public bool authenticated { get; private set; }

        public void Authenticate(Action<bool> callback) { Authenticate((ok, error) => { if (callback != null) callback(ok); }); }
        public void Authenticate(Action<bool, string> callback)
        {
            StandInDriver.NextFrame(() =>
            {
                authenticated = SocialTestHook.AuthenticateSucceeds;
                if (callback != null) callback(authenticated, authenticated ? null : "Authentication failed");
            });
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static readonly LocalUser user = new LocalUser();

        public static ILocalUser localUser { get { return user; } }
        public static void ShowAchievementsUI() { }
    }
}
