/*
 * Base class for authentication providers. Its virtual operations either do nothing or return a
 * call that has already finished, and each subclass overrides only what its service supports.
 * State shared across the hierarchy is the authentication flags, the friend lists and the identity
 * properties, which ProviderEntry packs into one record for the current user. Forget clears the
 * flags and sets HasForgotten, which subclasses check before reporting an identity.
 */
using System.Collections.Generic;
using ClientSDK.Renrevel;

public abstract class AuthProviderBase : INetworkProvider
{
    public abstract ProviderType ProviderType { get; }
    
    /// <summary>
    /// Each default call is finished when created and leaves Success false, so a caller polling it
    /// sees an immediate failure.
    /// </summary>
    public virtual ProviderCall Initialize() { return new DummyProviderCall(); }
    
    public virtual ProviderCall Login() { return new DummyProviderCall(); }    
    public virtual ProviderCall RefreshSession() { return new DummyProviderCall(); }

    /// <summary>
    /// Returns null by default, so callers must handle providers that have no profile lookup.
    /// </summary>
    public virtual ProfileCall GetProfile() { return null; }

    public virtual void ReportProgress(AchievementSpec spec, int progress, bool unlocked) { }
    public virtual void ReportScore(string boardId, int score) { }

    public virtual void ShowAchievements() { }
    
    public ProviderEntry<FriendData> ProviderEntry
    {
        get
        {
            // Uid is read once so the null check and the entry use the same value; a null or empty
            // Uid yields no entry at all.
            string uid = Uid;
            return string.IsNullOrEmpty(uid) ? null : new ProviderEntry<FriendData>
            {
                Provider = ProviderType,
                AuthToken = AuthToken,
                Uid = uid,
                Data = new FriendData
                {
                    Uid = InternalUid,
                    Name = DisplayName,
                    Picture = Picture
                }
            };
        }
    }    
    
    protected bool HasForgotten { get; set; }
    public virtual void Forget()
    {
        // Clearing both flags means a login still pending when Forget runs no longer reports as
        // authenticating.
        IsAuthenticated = IsAuthenticating = false;
        HasForgotten = true;
    }

    public bool IsAuthenticating { get; set; }
    public bool IsAuthenticated { get; set; }
    public List<FriendEntry> Friends { get; set; }
    public List<FriendEntry> NonAppFriends { get; set; }
    
    // ReSharper disable once EmptyConstructor
    protected AuthProviderBase() { }

    protected class DummyProviderCall : ProviderCall
    {
        public DummyProviderCall()
        {
            _isDone = true;
        }
    }
    
    public virtual string Uid { get; set; }
    public virtual string AuthToken { get; set; }
    public virtual string DisplayName { get; set; }
    public virtual string Picture { get; set; }
    public virtual string InternalUid { get { return Uid; } }
}
