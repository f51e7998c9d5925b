/*
 * Provider for the game's own accounts. It keeps identity in the base properties, and on Forget it
 * also clears Uid, so ProviderEntry becomes null.
 */
using System.Collections.Generic;
using ClientSDK.Renrevel;

public class RenrevelProvider : AuthProviderBase
{
    public RenrevelProvider()
    {
        Friends = new List<FriendEntry>();
        NonAppFriends = new List<FriendEntry>();
    }

    public override void ReportProgress(AchievementSpec spec, int progress, bool unlocked)
    {
    }

    public override void Forget()
    {
        base.Forget();
        Uid = null;
    }

    public override ProviderType ProviderType { get { return ProviderType.DA; } }
}
