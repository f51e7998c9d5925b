// Stand-in for the maker's ClientSDK.Utils.UnixTimestamp (outside library, not to be had): the time in whole seconds
// since 1970-01-01 UTC.
using System;

namespace ClientSDK.Utils
{
    public static class UnixTimestamp
    {
        public static int Now
        {
            get { return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; }
        }
    }
}
