/*
 * Wraps the application client so that each call carries the current account's auth token, keeps
 * the last fetched leaderboard scores, and queues failed score reports in LocalStorage.
 * ReportScore bundles the new score with every queued score into one request. On success the queue
 * is cleared; on failure only the new score is appended, because earlier queued scores are still
 * stored. An unauthorized error starts at most one reauthentication at a time, guarded by the
 * retrying flag, and saves the new token when it succeeds.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

using ClientSDK.Renrevel;
using ClientSDK.Utils;

public class DAAppClient : ApplicationClient<ServerMessage, Account, FriendData> {
    /// <summary>
    /// LocalStorage key for the queue, stored as a map from leaderboard id to an array of scores.
    /// </summary>
    private const string PENDING_SCORES_KEY = "daPendingScoresKey";

    /// <summary>
    /// Null until the first successful GetScores. Each later fetch overwrites only the names it
    /// returns and leaves other boards in place.
    /// </summary>
    public Dictionary<string, LeaderboardScore[]> Leaderboards;

    /// <summary>
    /// True while a reauthentication request is outstanding, so further unauthorized errors do not
    /// start another one.
    /// </summary>
    private bool retrying = false;

    public DAAppClient(DAConnection conn) : base(conn) {
        // Routes every API error on this connection through OnAPIError.
        conn.SetGlobalErrorCallback(OnAPIError);
    }

    public IAsyncOp GetMessages(Action<Responses.GetMessagesResponse> callback) {
        return GetMessages(Account.Instance.AuthToken, callback);
    }

    public IAsyncOp AcceptMessage (ServerMessage message) {
        return AcceptMessages(new ServerMessage[] { message });
    }

    /// <summary>
    /// Collects the ids in input order and passes no callback.
    /// </summary>
    public IAsyncOp AcceptMessages(ServerMessage[] messages) {
        var acceptRequest = new Requests.AcceptMessagesRequest();
        List<string> ids = new List<string>();
        foreach (var message in messages) {
            ids.Add(message.Id);
        }
        acceptRequest.MessageIds = ids.ToArray();
        return AcceptMessages (acceptRequest, Account.Instance.AuthToken, null);
    }

    public IAsyncOp GetScores(string leaderboardId, LeaderboardFilter filter) {
        // The level id comes from GameController.LevelConfig.HumanId.
        return GetScores (Account.Instance.AuthToken, GameController.LevelConfig.HumanId, filter, (response) => {
            Logger.Log("GetScores Success!");

            if (Leaderboards == null) {
                Leaderboards = new Dictionary<string, LeaderboardScore[]>();
            }

            foreach (Leaderboard leaderboard in response.Leaderboards) {
                Leaderboards[leaderboard.Name] = leaderboard.Scores;
            }
        }, (error) => {
            Logger.Log("GetScores Failure: " + error.Message);
        });
    }

    public IAsyncOp ReportScore(string leaderboardId, int score) {
        var request = new Requests.LeaderboardRequest();
        var entry = new LeaderboardEntry<FriendData>();
        entry.Name = Account.Instance.DisplayName;
        entry.Score = score;

        request.Leaderboards = new Dictionary<string, LeaderboardEntry<FriendData>[]>();
        request.Leaderboards[leaderboardId] = new LeaderboardEntry<FriendData>[] { entry };

        var pendingScores = GetPendingScores();
        if (pendingScores != null) {
            // Each queued leaderboard replaces the single-entry array set above. When it is the
            // board being reported, the new entry goes first. Example: queued {"a":[5,7]} and
            // ReportScore("a",9) send "a" as [9,5,7].
            foreach (var leaderboard in pendingScores) {
                List<LeaderboardEntry<FriendData>> scores = new List<LeaderboardEntry<FriendData>>();
                if (leaderboard.Key == leaderboardId) {
                    scores.Add(entry);
                }
                foreach (var pendingScore in leaderboard.Value) {
                    var pendingEntry = new LeaderboardEntry<FriendData>();
                    pendingEntry.Name = Account.Instance.DisplayName;
                    pendingEntry.Score = pendingScore;
                    scores.Add(pendingEntry);
                }
                request.Leaderboards[leaderboard.Key] = scores.ToArray();
            }
        }

        return ReportScores (request, Account.Instance.AuthToken, (response) => {
            Logger.Log("Leaderboard Update Success!");
            // Every queued score was part of this request, so the whole queue is deleted.
            ClearPendingScores();
        }, (error) => {
            Logger.Log("Leaderboard Update Fail!");
            // Only the new score is added; earlier queued scores were never removed, so they stay
            // queued.
            StorePendingScore(leaderboardId, score);
        });
    }

    /// <summary>
    /// Starts from an empty map when the key is absent or loads as null, then appends the score.
    /// Example: {"a":[5]} plus ("a",7) becomes {"a":[5,7]}.
    /// </summary>
    private void StorePendingScore(string leaderboardId, int score) {
        Dictionary<string, int[]> pendingScores = null;
        if (LocalStorage.Instance.HasKey(PENDING_SCORES_KEY)) {
            pendingScores = LocalStorage.Instance.LoadObject<Dictionary<string, int[]>>(PENDING_SCORES_KEY);
        }
        if (pendingScores == null) {
            pendingScores = new Dictionary<string, int[]>();
        }
        List<int> scoreList = new List<int>();
        if (pendingScores.ContainsKey(leaderboardId) && pendingScores[leaderboardId] != null) {
            scoreList = pendingScores[leaderboardId].ToList();
        }
        scoreList.Add(score);
        pendingScores[leaderboardId] = scoreList.ToArray();
        LocalStorage.Instance.StoreObject(PENDING_SCORES_KEY, pendingScores);
    }

    /// <summary>
    /// Returns an empty map when nothing is queued.
    /// </summary>
    private Dictionary<string, int[]> GetPendingScores() {
        var pendingScores = new Dictionary<string, int[]>();
        if (LocalStorage.Instance.HasKey(PENDING_SCORES_KEY)) {
            pendingScores = LocalStorage.Instance.LoadObject<Dictionary<string, int[]>>(PENDING_SCORES_KEY);
        }
        return pendingScores;
    }

    private void ClearPendingScores() {
        LocalStorage.Instance.DeleteKey(PENDING_SCORES_KEY);
    }

    /// <summary>
    /// Reauthenticates only when the error is UNAUTHORIZED, no reauthentication is pending, and the
    /// account has providers. Both paths return false.
    /// </summary>
    private bool OnAPIError(APIError error) {
        if (error.StatusCode == APIError.ErrorCode.UNAUTHORIZED && !retrying) {
            if (Account.Instance != null && Account.Instance.Providers != null) {
                retrying = true;
                Logger.Log("OnAPIError: trying to authenticate");
                var request = new Requests.AuthenticationRequest {
                    Providers = ChaosSocial.Instance.GetProviderList()
                };
                Authenticate(request, (Responses.AccountResponse response) => {
                    Logger.Log("Reauth success!");
                    Account.Instance.AuthToken = response.Account.AuthToken;
                    // Clearing the flag in both callbacks lets a later unauthorized error try
                    // again.
                    retrying = false;
                }, (APIError err) => {
                    Logger.LogWarning("Reauth fail: " + err);
                    retrying = false;
                });

                return false;
            }
        }

        return false;
    }
}
