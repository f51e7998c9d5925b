// Stand-in for the maker's ClientSDK.Renrevel.APIConnection (outside library, not to be had): the Unity layer's component
// that sends the web API calls to the server its ServicesConfig names, and completes them each frame (Update).
using System;
using System.Collections.Generic;
using ClientSDK.Connection.Api;
using ClientSDK.Utils;
using UnityEngine;

namespace ClientSDK.Renrevel
{
    public class APIConnection<TData, TAccount> : MonoBehaviour
    {
        Func<APIError, bool> _globalError;

        public APIConnection() { SessionId = Guid.NewGuid().ToString("N"); }

        public APIConnection(ServicesConfig config) : this() { Config = config; }

        public ServicesConfig Config { get; set; }
        public string SessionId { get; private set; }

        // Sees every failed call first; when it answers true the call's own error callback is not run.
        public void SetGlobalErrorCallback(Func<APIError, bool> callback) { _globalError = callback; }

        // Like the device's reachability check: on the first frame with a config, a request to the server tells
        // ReachabilityManager whether it is reachable.
        bool _probed;

        void Update()
        {
            if (!_probed && Config != null)
            {
                _probed = true;
                ReachabilityManager.Report(Http.Send("GET", Config.Url(""), null, Config.Headers()).Result.Status != 0, true);
            }
            PendingCalls.Pump();
        }

        internal APICall<T> Send<T>(string method, string path, object body, string authToken, Action<T> success, Action<APIError> error) where T : class
        {
            string json = body == null ? null : Json.GetJsonString(body);
            Dictionary<string, string> headers = Config.Headers();
            headers["X-Session-Id"] = SessionId;
            headers["X-Auth-Token"] = authToken;
            headers["X-Signature"] = Crypto.Sign(json);
            return new APICall<T>(Http.Send(method, Config.Url(path), json, headers), success, error, _globalError);
        }
    }
}
