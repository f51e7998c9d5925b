// Stand-in for the maker's ClientSDK.Renrevel.ServicesConfig (outside library, not to be had): where the game's server
// is and who the app is, sent with every web API call.
using System.Collections.Generic;

namespace ClientSDK.Renrevel
{
    public class ServicesConfig
    {
        public ServicesConfig(string apiServer, string apiPath, int appId, string accessId, string secretId, bool secure, string platform)
        {
            ApiServer = apiServer;
            ApiPath = apiPath;
            AppId = appId;
            AccessId = accessId;
            SecretId = secretId;
            Secure = secure;
            Platform = platform;
        }

        public string ApiServer { get; private set; }
        public string ApiPath { get; private set; }
        public int AppId { get; private set; }
        public string AccessId { get; private set; }
        public string SecretId { get; private set; }
        public bool Secure { get; private set; }
        public string Platform { get; private set; }
        public string AppName { get; set; }
        public string AppBuildId { get; set; }

        // The address of an API path: the server (with http:// or https:// added when it names none), the API path, the path.
        internal string Url(string path)
        {
            string server = (ApiServer ?? "").TrimEnd('/');
            if (!server.Contains("://")) server = (Secure ? "https://" : "http://") + server;
            string apiPath = (ApiPath ?? "").Trim('/');
            return server + (apiPath.Length > 0 ? "/" + apiPath : "") + "/" + path.TrimStart('/');
        }

        internal Dictionary<string, string> Headers()
        {
            return new Dictionary<string, string>
            {
                { "X-App-Id", AppId.ToString() },
                { "X-Access-Id", AccessId },
                { "X-App-Name", AppName },
                { "X-App-Build", AppBuildId },
                { "X-Platform", Platform },
            };
        }
    }
}
