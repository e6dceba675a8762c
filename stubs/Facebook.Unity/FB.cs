// Stand-in for the Facebook SDK for Unity: a local sign-in and a Graph API that records calls, for running the game off the device.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        // Host and test hooks.
        public static string TestUserId = "10000";
        // null: the next login succeeds; "cancel": it is cancelled; anything else: it fails with that message. Used once.
        public static string NextLoginResult;
        public static readonly List<ApiCall> ApiCalls = new List<ApiCall>();

        public sealed class ApiCall
        {
            public string Query;
            public HttpMethod Method;
            public IDictionary<string, string> FormData;

            public override string ToString() => Method + " " + Query;
        }

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void ResetForTests()
        {
            TestUserId = "10000";
            NextLoginResult = null;
            ApiCalls.Clear();
            IsInitialized = false;
            AccessToken.CurrentAccessToken = null;
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        /// <summary>
        /// Does nothing here; the SDK logs an app activation event.
        /// </summary>
        public static void ActivateApp()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            string outcome = NextLoginResult;
            NextLoginResult = null;
            var result = new LocalResult();
            if (outcome == "cancel")
            {
                result.Cancelled = true;
                result.RawResult = "{\"cancelled\":true}";
            }
            else if (outcome != null)
            {
                result.Error = outcome;
                result.RawResult = "{\"error\":\"login failed\"}";
            }
            else
            {
                var current = AccessToken.CurrentAccessToken;
                var granted = (current != null && current.UserId == TestUserId ? current.Permissions : Enumerable.Empty<string>())
                    .Concat(permissions ?? Enumerable.Empty<string>()).Distinct().ToList();
                AccessToken.CurrentAccessToken = new AccessToken(TestUserId, granted);
                result.RawResult = "{\"user_id\":\"" + TestUserId + "\"}";
            }
            callback?.Invoke(result);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// Nothing is sent: the call is only recorded and answered at once with an empty result,
        /// unlike a real Graph request.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            ApiCalls.Add(new ApiCall { Query = query, Method = method, FormData = formData == null ? null : new Dictionary<string, string>(formData) });
            callback?.Invoke(new LocalResult());
        }

        /// <summary>
        /// The form is ignored and the call is recorded with null form data, whereas the SDK sends
        /// the form's fields with the request.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData)
        {
            API(query, method, callback, (IDictionary<string, string>)null);
        }

        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            callback?.Invoke(new LocalResult());
        }

        public static class Mobile
        {
            public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback = null)
            {
                callback?.Invoke(new LocalResult());
            }
        }
    }
}
