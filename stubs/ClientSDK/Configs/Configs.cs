// Stand-ins for the maker's ClientSDK.Configs (outside library, not to be had): DataObjectConfig, which names the web
// request a config record type is fetched with, and RailsGetConfigsWebRequest, the server's configs call (GET configs/{path}).
using System;
using ClientSDK.Renrevel;

namespace ClientSDK.Configs
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DataObjectConfigAttribute : Attribute
    {
        public Type RequestType { get; set; }
    }

    public class RailsGetConfigsWebRequest
    {
        readonly ServicesConfig _config;
        readonly string _path;

        public RailsGetConfigsWebRequest(ServicesConfig config, string path)
        {
            _config = config;
            _path = path;
        }

        // Fetches configs/{path} (a data file, or a folder's files as one array) and reads it as T.
        public APICall<T> Send<T>(Action<T> success = null, Action<APIError> error = null) where T : class
        {
            return new APICall<T>(Http.Send("GET", _config.Url("configs/" + _path), null, _config.Headers()), success, error, null);
        }
    }
}
