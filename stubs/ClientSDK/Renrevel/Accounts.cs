// Stand-ins for the maker's ClientSDK.Renrevel account types (outside library, not to be had): the server's account
// record, the social providers an account logs in with, and friends found on them.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ClientSDK.Renrevel
{
    // Written by name in JSON. Several names stand for one provider, as the game's files spell them.
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ProviderType
    {
        NONE = 0, None = NONE,
        RENREVEL = 1, DA = RENREVEL, LOCAL = RENREVEL,
        FACEBOOK = 2, FB = FACEBOOK, Facebook = FACEBOOK, facebook = FACEBOOK,
        GC = 3,
        AMAZON = 4, Amazon = AMAZON, WHISPERSYNC = AMAZON,
    }

    public class ProviderEntry<T>
    {
        public ProviderType Provider;
        public string Uid;
        public string AuthToken;
        public T Data;

        // One provider's login is the same entry whatever its token or data.
        public override bool Equals(object obj)
        {
            return obj is ProviderEntry<T> other && other.Provider == Provider && other.Uid == Uid;
        }

        public override int GetHashCode() { return (int)Provider ^ (Uid ?? "").GetHashCode(); }
    }

    public class FriendEntry
    {
        public string Uid;
        public string Name;
        public string Picture;
    }

    public abstract class BaseAccount<TPrivate, TPublic, TFriend>
    {
        protected BaseAccount()
        {
            Providers = new List<ProviderEntry<TFriend>>();
        }

        public string Id { get; set; }
        public string AuthToken { get; set; }
        public int Version { get; set; }
        public int DataVersion { get; set; }
        public string DisplayName { get; set; }
        public DateTime CreatedAt { get; set; }
        public List<string> DeviceIds { get; set; }
        public List<ProviderEntry<TFriend>> Providers { get; set; }
        public TPrivate PrivateData { get; set; }
        public TPublic PublicData { get; set; }
    }
}
