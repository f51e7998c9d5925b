// Stand-in for the Facebook Unity SDK (outside library; Facebook is not reached): a local test user logs in, the other
// local users are its friends; Graph calls are answered from that local state through their callbacks, at once. App
// requests go to the server that RequestsServer names (the game server's stand-in keeps them as messages to each
// recipient) and come back from it as the recipient's apprequests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Facebook
{
    public delegate void FacebookDelegate(FBResult result);
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);

    public enum HttpMethod { GET, POST, DELETE }

    public class FBResult
    {
        public FBResult(string text, string error)
        {
            Text = text;
            Error = error;
        }

        public string Text { get; private set; }
        public string Error { get; private set; }
    }

    public static class FB
    {
        const string TestUserId = "100000000000001";

        class Person
        {
            public string Id, FirstName, LastName;
            public bool Installed;
            public string Name { get { return FirstName + " " + LastName; } }
        }

        static readonly List<Person> s_users = new List<Person>
        {
            new Person { Id = TestUserId, FirstName = "Test", LastName = "User", Installed = true },
            new Person { Id = "100000000000002", FirstName = "Ada", LastName = "Friend", Installed = true },
            new Person { Id = "100000000000003", FirstName = "Ben", LastName = "Friend", Installed = true },
            new Person { Id = "100000000000004", FirstName = "Cleo", LastName = "Friend", Installed = false },
        };
        static Person s_me = s_users[0];
        // The logged-in user's achievements and score.
        static readonly List<string> s_achievements = new List<string>();
        static int s_score;
        static readonly HttpClient s_http = new HttpClient(new HttpClientHandler { UseProxy = false });

        // Where app requests go (the game server's stand-in, http://127.0.0.1:port/); the player and tests set it.
        public static string RequestsServer { get; set; }

        // The local user that the next Login signs in: the test user unless a test names one of its friends.
        public static string LocalUserId { get; set; } = TestUserId;

        public static bool IsLoggedIn { get; private set; }
        public static string UserId { get; private set; }
        public static string AccessToken { get; private set; }

        /// <summary>
        /// onHideUnity is never called and onInitComplete runs at once; the SDK calls onHideUnity
        /// when its own interface hides or shows the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            onInitComplete();
        }

        /// <summary>
        /// Nothing is reported to Facebook; success comes back at once.
        /// </summary>
        public static void PublishInstall(FacebookDelegate callback)
        {
            callback(new FBResult(new JObject { ["success"] = true }.ToString(Newtonsoft.Json.Formatting.None), null));
        }

        /// <summary>
        /// The scope is ignored and no login dialog appears, whereas the SDK asks the person to log
        /// in and grant those permissions.
        /// </summary>
        public static void Login(string scope, FacebookDelegate callback)
        {
            IsLoggedIn = true;
            s_me = s_users.First(u => u.Id == LocalUserId);
            UserId = s_me.Id;
            AccessToken = "local-fb-token-" + Guid.NewGuid().ToString("N");
            callback(new FBResult(new JObject { ["is_logged_in"] = true, ["user_id"] = UserId, ["access_token"] = AccessToken }.ToString(Newtonsoft.Json.Formatting.None), null));
        }

        /// <summary>
        /// The SDK sends any Graph query to Facebook; here only the shown profile, apprequests,
        /// achievement, score and delete calls are answered, the query string (fields and the like)
        /// is ignored, and the rest give an error result.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData = null)
        {
            if (!IsLoggedIn)
            {
                callback(new FBResult(null, "Not logged in"));
                return;
            }
            string path = query.Split('?')[0].Trim('/');
            string[] parts = path.Split('/');
            string who = parts[0] == "me" ? s_me.Id : parts[0];
            string edge = parts.Length > 1 ? parts[1] : null;
            JToken answer = null;
            if (method == HttpMethod.GET && who == s_me.Id && edge == null)
                answer = Profile();
            else if (method == HttpMethod.GET && who == s_me.Id && edge == "apprequests")
                answer = Requests(HttpMethod.GET, "apprequests/" + s_me.Id, null);
            else if (method == HttpMethod.POST && who == s_me.Id && edge == "achievements" && formData != null && formData.ContainsKey("achievement"))
            {
                s_achievements.Add(formData["achievement"]);
                answer = new JObject { ["success"] = true };
            }
            else if (method == HttpMethod.POST && who == s_me.Id && edge == "scores" && formData != null && formData.ContainsKey("score"))
            {
                s_score = int.Parse(formData["score"]);
                answer = new JObject { ["success"] = true };
            }
            else if (method == HttpMethod.DELETE && edge == null)
                answer = Requests(HttpMethod.DELETE, "apprequests/" + Uri.EscapeDataString(path), null);
            callback(answer != null ? new FBResult(answer.ToString(Newtonsoft.Json.Formatting.None), null) : new FBResult(null, "Unsupported Graph call: " + method + " " + query));
        }

        /// <summary>
        /// No request dialog is shown, and filters, excludeIds and maxRecipients are ignored,
        /// whereas the SDK lets the player pick recipients in its dialog.
        /// </summary>
        public static void AppRequest(string message, string[] to, string filters, string[] excludeIds, int? maxRecipients,
            string data, string title, FacebookDelegate callback)
        {
            if (!IsLoggedIn)
            {
                callback(new FBResult(null, "Not logged in"));
                return;
            }
            JToken answer = Requests(HttpMethod.POST, "apprequests", new JObject
            {
                ["from"] = new JObject { ["id"] = s_me.Id, ["name"] = s_me.Name },
                ["to"] = new JArray(to ?? new string[0]), ["message"] = message, ["title"] = title, ["data"] = data,
            });
            callback(answer != null ? new FBResult(answer.ToString(Newtonsoft.Json.Formatting.None), null) : new FBResult(null, "App request not sent"));
        }

        // An app request call to RequestsServer; null when it fails.
        static JToken Requests(HttpMethod method, string path, JObject body)
        {
            try
            {
                var request = new HttpRequestMessage(new System.Net.Http.HttpMethod(method.ToString()), RequestsServer.TrimEnd('/') + "/" + path);
                if (body != null) request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
                using (HttpResponseMessage response = s_http.SendAsync(request).Result)
                    return response.IsSuccessStatusCode ? JToken.Parse(response.Content.ReadAsStringAsync().Result) : null;
            }
            catch (Exception) { return null; }
        }

        static JObject Profile()
        {
            return new JObject
            {
                ["id"] = s_me.Id,
                ["first_name"] = s_me.FirstName,
                ["name"] = s_me.Name,
                ["email"] = "test.user@example.com",
                ["picture"] = Picture(),
                ["friends"] = new JObject
                {
                    ["data"] = new JArray(s_users.Where(f => f != s_me).Select(f => new JObject
                    {
                        ["id"] = f.Id, ["name"] = f.Name, ["installed"] = f.Installed, ["picture"] = Picture()
                    }))
                }
            };
        }

        // The local test users have no photo.
        static JObject Picture()
        {
            return new JObject { ["data"] = new JObject { ["url"] = "", ["is_silhouette"] = true } };
        }
    }
}
