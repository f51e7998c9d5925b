// Stand-in for the maker's ClientSDK.Renrevel.APIError (outside library, not to be had): a failed web API call, with the
// HTTP status (0 when the server was not reached) and the server's message.
using System.Net;

namespace ClientSDK.Renrevel
{
    public class APIError
    {
        // The status as the callers compare it: with HttpStatusCode values, plain numbers and the named codes below.
        public struct ErrorCode
        {
            public static readonly ErrorCode UNAUTHORIZED = new ErrorCode(401);

            readonly int _code;
            public ErrorCode(int code) { _code = code; }

            public static implicit operator int(ErrorCode c) { return c._code; }
            public static implicit operator HttpStatusCode(ErrorCode c) { return (HttpStatusCode)c._code; }
            public override string ToString() { return ((HttpStatusCode)_code).ToString(); }
        }

        public APIError(int statusCode, string message)
        {
            StatusCode = new ErrorCode(statusCode);
            Message = message;
        }

        public ErrorCode StatusCode { get; private set; }
        public string Message { get; private set; }

        public override string ToString() { return "APIError " + (int)StatusCode + ": " + Message; }
    }
}
