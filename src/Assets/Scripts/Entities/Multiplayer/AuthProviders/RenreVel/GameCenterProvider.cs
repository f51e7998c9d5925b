/*
 * Runs a GC-type login and builds profile calls for an auth provider. Login and RefreshSession
 * both create a GcLoginCall, start it at once and return it, so callers get a call that is already
 * running and poll it. GetProfile works the same way with a GcProfileCall, whose completion
 * depends on two flags, one for the photo and one for friends. The achievement and score methods
 * here only log the results passed to their callbacks.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using ClientSDK.Renrevel;
using ClientSDK.Utils;

public class GameCenterProvider : AuthProviderBase
{
    private static SHA256 _hasher;

    /// <summary>
    /// Both friend lists start empty rather than null.
    /// </summary>
    public GameCenterProvider()
    {
        Logger.Log("GameCenterProvider ctor");
        Friends = new List<FriendEntry>();
        NonAppFriends = new List<FriendEntry>();
    }

    ~GameCenterProvider()
    {
    }

    /// <summary>
    /// Refreshing reuses the full login path, so it also clears HasForgotten and starts a new call.
    /// </summary>
    public override ProviderCall RefreshSession()
    {
        return Login();
    }

    public override ProviderCall Login()
    {
        HasForgotten = false;
        var loginCall = new GcLoginCall();
        loginCall.Go();
        return loginCall;
    }

    private class GcLoginCall : ProviderCall
    {
        /// <summary>
        /// Static, so a cancel recorded by one login call shows in the log of every later one until
        /// a successful authentication clears it.
        /// </summary>
        private static bool _hasCanceled;
        
        public GcLoginCall()
		{}

        public override void Go()
        {
            Logger.Log("GcLoginCall.Go() - hasCanceled? " + _hasCanceled);
            base.Go();
            // Done is set right after base.Go, so the logged _isAuthing value is false at this
            // point.
            _isDone = true;
            Logger.Log("GameCenterProvider.Login() _isAuthing = " + !_isDone);
        }

        private void OnPlayerAuthenticated()
        {
            // Success is set to true only on this path. The failure path marks the call done but
            // leaves Success as it was.
            Success = _isDone = true;
            _hasCanceled = false;
        }

        private void OnPlayerFailedToAuthenticate(string message)
        {
            Logger.Log("GC Auth Failure: " + message);
            _isDone = true;
            _hasCanceled = true;
        }
    }

    public override ProfileCall GetProfile()
    {
        var profileCall = new GcProfileCall();
        profileCall.Go();
        return profileCall;
    }

    private class GcProfileCall : ProfileCall
    {
        private bool _photoDone;
        private bool _friendsDone;
        
        public GcProfileCall()
		{}

        /// <summary>
        /// The call stays pending until both the photo flag and the friends flag are true.
        /// </summary>
        protected override bool _isDone { get { return _photoDone && _friendsDone; } }

        public override void Go()
        {
            base.Go();
            Response = new ProfileResponse();
            // Both flags are set here, so _isDone is already true when Go returns.
            _photoDone = _friendsDone = true;
        }

        // At least for now, consider a failed retrieval of photo and/or friends to still count as a successful profile call
        public override bool Success { get { return !string.IsNullOrEmpty(Response.DisplayName); } }

        /// <summary>
        /// A data failure ends only the friends part. Success still depends on DisplayName.
        /// </summary>
        private void OnLoadPlayerDataFailed(string message)
        {
            Logger.LogError("GameCenterProvider.OnLoadPlayerDataFailed: " + message);
            _friendsDone = true;
        }

        private void OnProfilePhotoLoaded(string path)
        {
            Logger.Log("profilePhotoLoaded: " + path);
            Response.Picture = path;
            _photoDone = true;
        }

        /// <summary>
        /// A photo failure finishes the photo part and leaves Picture unset.
        /// </summary>
        private void OnProfilePhotoLoadFailed(string message)
        {
            _photoDone = true;
        }
    }

    public override void ReportProgress(AchievementSpec spec, int progress, bool unlocked)
    {
    }

    public override void ReportScore(string boardId, int score)
    {
        if (boardId == "honor_roll")
        {
        }
    }

    public void OnReportAchievementFailed(string result)
    {
        Logger.LogError("GameCenter report achievement failure: " + result);
    }

    public void OnReportAchievementFinished(string result)
    {
        Logger.Log("GameCenter report achievement finished: " + result);
    }

    public override void ShowAchievements()
    {
    }

    public override ProviderType ProviderType { get { return ProviderType.GC; } }
}
