/*
 * Defines the polled operation that providers return. Go records a start time, callbacks set
 * _isDone and Success, and callers poll Done; ProfileCall adds a ProfileResponse whose friend
 * lists start empty.
 */
using System;
using System.Collections.Generic;
using ClientSDK.Renrevel;

public class ProviderCall : IAsyncOp
{
    public int TimeoutMS;

    private DateTime _start;

    public ProviderCall()
	{}

	protected virtual bool _isDone { get; set; }

    virtual public void Go()
    {
        _start = DateTime.Now;
    }

    public bool Done
    {
        // Also true once TimeoutMS is positive and that many milliseconds have passed since Go.
        // With TimeoutMS 1000 and no callback, Done turns true after one second while Success
        // stays false.
        get { return _isDone || (TimeoutMS > 0 && (DateTime.Now - _start).TotalMilliseconds > TimeoutMS); }
        set { _isDone = value; }
    }

    public virtual bool Success { get; set; }
}

public class ProfileResponse
{
    public string DisplayName;
    public string Picture;
    public List<FriendEntry> Friends;
    public List<FriendEntry> NonAppFriends;

    public ProfileResponse()
    {
        Friends = new List<FriendEntry>();
        NonAppFriends = new List<FriendEntry>();
    }
}

public class ProfileCall : ProviderCall
{
    public ProfileCall()
	{}

    public ProfileResponse Response { get; set; }
}
