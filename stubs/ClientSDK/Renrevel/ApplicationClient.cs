// Stand-in for the maker's ClientSDK.Renrevel.ApplicationClient (outside library, not to be had): the game server's web
// API, one method a call. Each sends JSON over its connection and answers an APICall that completes on the game's thread.
// Protocol (paths under ServicesConfig's server and API path; X-Auth-Token header where a token is given):
//   POST accounts/authenticate, GET accounts/me, PUT accounts/{id}, PUT accounts/{id}/friends, GET accounts/{id}/friends,
//   GET messages, POST messages/accept, GET leaderboards/{levelId}?filter=F, POST leaderboards, POST purchases/verify.
using System;
using System.Collections.Generic;

namespace ClientSDK.Renrevel
{
    public class ApplicationClient<TMessage, TAccount, TFriend> where TMessage : class where TAccount : class where TFriend : class
    {
        public static class Requests
        {
            public class AuthenticationRequest
            {
                public bool Upsert;
                public List<ProviderEntry<TFriend>> Providers;
            }

            public class UpdateFriendsRequest
            {
                public bool Background;
                public Dictionary<ProviderType, List<FriendEntry>> Networks;
            }

            public class AcceptMessagesRequest
            {
                public string[] MessageIds;
            }

            public class LeaderboardRequest
            {
                public Dictionary<string, LeaderboardEntry<TFriend>[]> Leaderboards;
            }

            public class VerifyPurchaseRequest
            {
                public string Store;
                public string StoreReceipt;
            }
        }

        public static class Responses
        {
            public class AccountResponse { public TAccount Account; }
            public class GetFriendsResponse { public TAccount[] Accounts; }
            public class UpdateFriendsResponse { }
            public class GetMessagesResponse { public TMessage[] Messages; }
            public class AcceptMessagesResponse { }
            public class GetScoresResponse { public Leaderboard[] Leaderboards; }
            public class ReportScoresResponse { }
            public class VerifyPurchaseResponse { }
        }

        readonly APIConnection<JsonData, TAccount> _connection;

        public ApplicationClient(APIConnection<JsonData, TAccount> connection) { _connection = connection; }

        public APICall<Responses.AccountResponse> Authenticate(Requests.AuthenticationRequest request,
            Action<Responses.AccountResponse> success = null, Action<APIError> error = null)
        {
            return _connection.Send("POST", "accounts/authenticate", request, null, success, error);
        }

        public APICall<Responses.AccountResponse> GetMe(string authToken, Action<Responses.AccountResponse> success = null, Action<APIError> error = null)
        {
            return _connection.Send("GET", "accounts/me", null, authToken, success, error);
        }

        public APICall<Responses.AccountResponse> UpdateAccount(TAccount account, string userId, string authToken,
            Action<Responses.AccountResponse> success = null, Action<APIError> error = null)
        {
            return _connection.Send("PUT", "accounts/" + Uri.EscapeDataString(userId ?? ""), account, authToken, success, error);
        }

        public APICall<Responses.UpdateFriendsResponse> UpdateFriends(Requests.UpdateFriendsRequest request, string userId, string authToken,
            Action<Responses.UpdateFriendsResponse> success = null, Action<APIError> error = null)
        {
            return _connection.Send("PUT", "accounts/" + Uri.EscapeDataString(userId ?? "") + "/friends", request, authToken, success, error);
        }

        public APICall<Responses.GetFriendsResponse> GetFriends(string userId, string authToken,
            Action<Responses.GetFriendsResponse> success = null, Action<APIError> error = null)
        {
            return _connection.Send("GET", "accounts/" + Uri.EscapeDataString(userId ?? "") + "/friends", null, authToken, success, error);
        }

        public APICall<Responses.GetMessagesResponse> GetMessages(string authToken, Action<Responses.GetMessagesResponse> success = null, Action<APIError> error = null)
        {
            return _connection.Send("GET", "messages", null, authToken, success, error);
        }

        public APICall<Responses.AcceptMessagesResponse> AcceptMessages(Requests.AcceptMessagesRequest request, string authToken,
            Action<Responses.AcceptMessagesResponse> success = null, Action<APIError> error = null)
        {
            return _connection.Send("POST", "messages/accept", request, authToken, success, error);
        }

        public APICall<Responses.GetScoresResponse> GetScores(string authToken, string levelId, LeaderboardFilter filter,
            Action<Responses.GetScoresResponse> success = null, Action<APIError> error = null)
        {
            return _connection.Send("GET", "leaderboards/" + Uri.EscapeDataString(levelId ?? "") + "?filter=" + filter, null, authToken, success, error);
        }

        public APICall<Responses.ReportScoresResponse> ReportScores(Requests.LeaderboardRequest request, string authToken,
            Action<Responses.ReportScoresResponse> success = null, Action<APIError> error = null)
        {
            return _connection.Send("POST", "leaderboards", request, authToken, success, error);
        }

        public APICall<Responses.VerifyPurchaseResponse> VerifyPurchase(Requests.VerifyPurchaseRequest request, string userId, string authToken,
            Action<Responses.VerifyPurchaseResponse> success = null, Action<APIError> error = null)
        {
            return _connection.Send("POST", "purchases/verify?user=" + Uri.EscapeDataString(userId ?? ""), request, authToken, success, error);
        }
    }
}
