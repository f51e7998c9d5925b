// Stand-in for the maker's ClientSDK web transport (outside library, not to be had): one HTTP exchange on a background
// task. Only loopback hosts are reached; any other host answers as unreachable (status 0).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ClientSDK.Renrevel
{
    internal class HttpResult
    {
        public int Status;      // 0: the server was not reached
        public string Body;
        public string Reason;
    }

    internal static class Http
    {
        static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };

        public static Task<HttpResult> Send(string method, string url, string body, IDictionary<string, string> headers)
        {
            return Task.Run(async () =>
            {
                try
                {
                    var uri = new Uri(url);
                    if (!uri.IsLoopback)
                        return new HttpResult { Status = 0, Reason = "only loopback servers are reached here: " + uri.Host };
                    var request = new HttpRequestMessage(new HttpMethod(method), uri);
                    if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                    if (headers != null)
                        foreach (var h in headers)
                            if (h.Value != null) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using (HttpResponseMessage response = await s_client.SendAsync(request).ConfigureAwait(false))
                        return new HttpResult
                        {
                            Status = (int)response.StatusCode,
                            Body = await response.Content.ReadAsStringAsync().ConfigureAwait(false),
                            Reason = response.ReasonPhrase,
                        };
                }
                catch (Exception e)
                {
                    return new HttpResult { Status = 0, Reason = e.GetBaseException().Message };
                }
            });
        }
    }
}
