// Stand-in for the maker's ClientSDK web call (outside library, not to be had): the HTTP exchange runs on a background
// task; the call completes on the game's thread, when a coroutine polls Done or the connection's Update pumps the calls,
// and only then parses the answer and runs the success or error callbacks. Polling Done gives the answer up to 100 ms to
// come, so that a local server's answer lands in the same frame and runs take the same frames each time.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientSDK.Connection.Api;
using ClientSDK.Utils;
using Newtonsoft.Json.Linq;

namespace ClientSDK.Renrevel
{
    internal interface IPendingCall
    {
        bool Complete();
    }

    internal static class PendingCalls
    {
        static readonly List<IPendingCall> s_calls = new List<IPendingCall>();

        public static void Add(IPendingCall call) { lock (s_calls) s_calls.Add(call); }
        public static void Remove(IPendingCall call) { lock (s_calls) s_calls.Remove(call); }

        // Completes every call whose answer has come (main thread).
        public static void Pump()
        {
            IPendingCall[] calls;
            lock (s_calls) calls = s_calls.ToArray();
            foreach (IPendingCall call in calls)
            {
                try { call.Complete(); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
        }
    }

    public class APICall<TResponse> : IAsyncOp, IPendingCall where TResponse : class
    {
        readonly Task<HttpResult> _task;
        readonly Action<TResponse> _success;
        readonly Action<APIError> _error;
        readonly Func<APIError, bool> _globalError;
        bool _done;
        static readonly TimeSpan PollWait = TimeSpan.FromMilliseconds(100);

        internal APICall(Task<HttpResult> task, Action<TResponse> success, Action<APIError> error, Func<APIError, bool> globalError)
        {
            _task = task;
            _success = success;
            _error = error;
            _globalError = globalError;
            PendingCalls.Add(this);
        }

        public bool Done { get { _task.Wait(PollWait); return Complete(); } }
        public TResponse Response { get; private set; }
        public APIError Error { get; private set; }
        public bool HasResponse { get { return Done && Response != null; } }
        public bool HasError { get { return Done && Error != null; } }

        bool IPendingCall.Complete() { return Complete(); }

        bool Complete()
        {
            if (_done || !_task.IsCompleted) return _done;
            _done = true;
            PendingCalls.Remove(this);
            HttpResult result = _task.Result;
            ReachabilityManager.Report(result.Status != 0);
            if (result.Status >= 200 && result.Status < 300)
            {
                Response = string.IsNullOrEmpty(result.Body) ? null : Json.GetObjectFromJson<TResponse>(result.Body);
                if (Response == null && typeof(TResponse).GetConstructor(Type.EmptyTypes) != null)
                    Response = (TResponse)Activator.CreateInstance(typeof(TResponse));   // an empty answer: a blank response
                _success?.Invoke(Response);
                return true;
            }
            Error = new APIError(result.Status, ErrorMessage(result));
            Logger.LogWarning("API call failed: " + Error);
            if (_globalError == null || !_globalError(Error))
                _error?.Invoke(Error);
            return true;
        }

        static string ErrorMessage(HttpResult result)
        {
            try
            {
                if (!string.IsNullOrEmpty(result.Body) && JToken.Parse(result.Body) is JObject o && o["Error"] != null)
                    return (string)o["Error"];
            }
            catch (Newtonsoft.Json.JsonException) { }
            return result.Reason;
        }
    }
}
