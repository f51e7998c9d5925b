// Stand-in for the Facebook Unity SDK (outside library; no network): a local test user logs in, with a local friends
// list; Graph calls are answered from that local state through their callbacks, at once.
using System;
using System.Collections.Generic;
using System.Linq;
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

        static readonly Person s_me = new Person { Id = TestUserId, FirstName = "Test", LastName = "User", Installed = true };
        static readonly List<Person> s_friends = new List<Person>
        {
            new Person { Id = "100000000000002", FirstName = "Ada", LastName = "Friend", Installed = true },
            new Person { Id = "100000000000003", FirstName = "Ben", LastName = "Friend", Installed = true },
            new Person { Id = "100000000000004", FirstName = "Cleo", LastName = "Friend", Installed = false },
        };
        // Requests other players sent the test user (none unless a friend sends one), those it sent, its scores, its achievements.
        static readonly List<JObject> s_incoming = new List<JObject>();
        static readonly List<JObject> s_sent = new List<JObject>();
        static readonly List<string> s_achievements = new List<string>();
        static int s_score, s_nextId = 1;

        public static bool IsLoggedIn { get; private set; }
        public static string UserId { get; private set; }
        public static string AccessToken { get; private set; }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            onInitComplete();
        }

        public static void PublishInstall(FacebookDelegate callback)
        {
            callback(new FBResult(new JObject { ["success"] = true }.ToString(Newtonsoft.Json.Formatting.None), null));
        }

        public static void Login(string scope, FacebookDelegate callback)
        {
            IsLoggedIn = true;
            UserId = s_me.Id;
            AccessToken = "local-fb-token-" + Guid.NewGuid().ToString("N");
            callback(new FBResult(new JObject { ["is_logged_in"] = true, ["user_id"] = UserId, ["access_token"] = AccessToken }.ToString(Newtonsoft.Json.Formatting.None), null));
        }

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
                answer = new JObject { ["data"] = new JArray(s_incoming) };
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
            {
                string id = path.Split('_')[0];
                int removed = s_incoming.RemoveAll(r => (string)r["id"] == id || (string)r["id"] == path);
                answer = removed > 0 ? new JObject { ["success"] = true } : null;
            }
            callback(answer != null ? new FBResult(answer.ToString(Newtonsoft.Json.Formatting.None), null) : new FBResult(null, "Unsupported Graph call: " + method + " " + query));
        }

        public static void AppRequest(string message, string[] to, string filters, string[] excludeIds, int? maxRecipients,
            string data, string title, FacebookDelegate callback)
        {
            if (!IsLoggedIn)
            {
                callback(new FBResult(null, "Not logged in"));
                return;
            }
            string requestId = (s_nextId++).ToString();
            var recipients = new JArray(to ?? new string[0]);
            s_sent.Add(new JObject { ["id"] = requestId, ["message"] = message, ["title"] = title, ["data"] = data, ["to"] = recipients });
            callback(new FBResult(new JObject { ["request"] = requestId, ["to"] = recipients }.ToString(Newtonsoft.Json.Formatting.None), null));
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
                    ["data"] = new JArray(s_friends.Select(f => new JObject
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
