// Stand-in for the Facebook sign-in SDK (Facebook.Unity), completing the project's own Facebook/Unity files.
// Init completes at once; a log-in answers cancelled unless FB_USER_ID and FB_EMAIL are set, and then signs
// in that id; the Graph call "/me?fields=email" answers that email.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult { }

    public class AccessToken
    {
        public string UserId { get; private set; }
        public static AccessToken CurrentAccessToken { get; private set; }
        internal AccessToken(string userId) { UserId = userId; }
        internal static void Set(AccessToken token) => CurrentAccessToken = token;
    }

    class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
        public AccessToken AccessToken { get; set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        /// <summary>
        /// Does nothing here, whereas the SDK logs an app-activation event.
        /// </summary>
        public static void ActivateApp() { }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            // Neither the permissions nor IsInitialized are checked here, whereas the SDK throws
            // when FB.Init has not been called.
            string id = Environment.GetEnvironmentVariable("FB_USER_ID");
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(Environment.GetEnvironmentVariable("FB_EMAIL")))
            {
                callback(new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" });
                return;
            }
            AccessToken.Set(new AccessToken(id));
            callback(new Result { RawResult = "{\"user_id\":\"" + id + "\"}", AccessToken = AccessToken.CurrentAccessToken });
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            // The HTTP method is ignored, and any other query fails here instead of going to the
            // Graph API.
            if (!IsLoggedIn || query != "/me?fields=email")
            {
                callback(new Result { Error = "unsupported request" });
                return;
            }
            string email = Environment.GetEnvironmentVariable("FB_EMAIL");
            callback(new Result { RawResult = "{\"email\":\"" + email + "\"}", ResultDictionary = new Dictionary<string, object> { ["email"] = email } });
        }
    }
}
