/// <summary>
/// Plain record of one user's identifier, display name and picture, used inside provider entries.
/// </summary>
public class FriendData
{
    public string Uid;
    public string Name;
    public string Picture;
}
