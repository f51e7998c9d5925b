// Stand-in for the maker's ClientSDK.Connection.Api.ReachabilityManager (outside library, not to be had): tells the game when
// the server becomes reachable or unreachable, as the SDK's web calls find it.
using System;

namespace ClientSDK.Connection.Api
{
    public static class ReachabilityManager
    {
        public class NetworkStatus
        {
            public bool InternetActive { get; internal set; }
        }

        static bool? s_active;

        public static event Action<NetworkStatus> NetworkStatusUpdated;

        // A new start's state: no one listening and nothing known yet (the tests start the game many times in one process).
        public static void Reset()
        {
            NetworkStatusUpdated = null;
            s_active = null;
        }

        // Called on the main thread with each finished web call, and with a connection's first check (initial), which
        // is always told.
        internal static void Report(bool reached, bool initial = false)
        {
            if (s_active == reached && !initial) return;
            s_active = reached;
            NetworkStatusUpdated?.Invoke(new NetworkStatus { InternetActive = reached });
        }
    }
}
