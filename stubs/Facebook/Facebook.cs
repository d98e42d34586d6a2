// Plain stand-in for the Facebook SDK for Unity (Facebook.Unity). There is no network service here: logging
// in makes a local user (fixed id and token); Graph calls answer from that user for "me", else with an error.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    /// <summary>
    /// Only Error and ResultDictionary exist here; the SDK's IResult also has RawResult and
    /// Cancelled, and its login result carries an AccessToken.
    /// </summary>
    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    public class AccessToken
    {
        internal const string LocalUserId = "local_user";
        internal const string LocalToken = "local_token";

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; private set; }
        public string TokenString { get; private set; }

        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }
    }

    public static class FB
    {
        internal const string NoService = "no network service here";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        /// <summary>The signed-in user's token, or null when no one is signed in.</summary>
        public static string FbIdToken
        {
            get { return IsLoggedIn ? AccessToken.CurrentAccessToken.TokenString : null; }
        }

        /// <summary>
        /// Marks the SDK ready and calls onInitComplete before returning; the SDK's FB.Init needs
        /// an app id and completes later. onHideUnity and authResponse are ignored here.
        /// </summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            // No dialog is shown and the permissions are ignored, so login always succeeds at
            // once, where the SDK can report a cancel or an error through its callback later.
            AccessToken.CurrentAccessToken = new AccessToken(AccessToken.LocalToken, AccessToken.LocalUserId);
            if (callback != null)
            {
                callback(new Result(null, new Dictionary<string, object> { { "user_id", AccessToken.LocalUserId }, { "access_token", AccessToken.LocalToken } }));
            }
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// formData is never read, and the callback runs before this returns instead of after a
        /// network reply.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Result result;
            string path = (query ?? string.Empty).TrimStart('/');
            int q = path.IndexOf('?');
            if (q >= 0)
            {
                path = path.Substring(0, q);
            }
            if (!IsLoggedIn)
            {
                result = new Result("not logged in", null);
            }
            else if (method == HttpMethod.GET && (path == "me" || path == AccessToken.CurrentAccessToken.UserId))
            {
                result = new Result(null, new Dictionary<string, object> { { "id", AccessToken.CurrentAccessToken.UserId } });
            }
            else
            {
                result = new Result(NoService, null);
            }
            if (callback != null)
            {
                callback(result);
            }
        }

        sealed class Result : ILoginResult, IGraphResult
        {
            public string Error { get; private set; }
            public IDictionary<string, object> ResultDictionary { get; private set; }

            public Result(string error, IDictionary<string, object> dict)
            {
                Error = error;
                ResultDictionary = dict;
            }
        }
    }
}
