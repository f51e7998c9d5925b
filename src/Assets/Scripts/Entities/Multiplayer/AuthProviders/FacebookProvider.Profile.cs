/*
 * Turns the answer to the profile Graph call into the player's name, picture URL and two friend
 * lists, and sets them on both the call's Response and the parent provider. The nested classes
 * mirror the JSON shape that Json.GetObjectFromJson fills. The callback reads them, sorts each
 * friend by its installed flag, then marks the call done with Success set.
 */
using System.Collections.Generic;
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using Facebook;

public partial class FacebookProvider
{
    /// <summary>
    /// The answer to the profile call's Graph query (/me with first_name, picture and friends).
    /// </summary>
    private class FbPicture
    {
        public FbPictureData data;
    }

    private class FbPictureData
    {
        public string url;
    }

    private class FbFriend
    {
        public string id;
        public string name;
        public bool installed;
        public FbPicture picture;
    }

    private class FbFriendList
    {
        public FbFriend[] data;
    }

    private class FbMe
    {
        public string id;
        public string first_name;
        public FbPicture picture;
        public FbFriendList friends;
    }

    private partial class FbProfileCall
    {
        /// <summary>
        /// Fills the response and the provider with the player's name and picture and splits the friends into those who
        /// play (Friends) and those who don't (NonAppFriends).
        /// </summary>
        private void ProfileInformationCallback(FBResult result)
        {
            // A non-empty Error skips parsing, so an error and a failed parse both end here with
            // Success false and the call marked done, and nothing is written to Response or the
            // provider.
            FbMe me = string.IsNullOrEmpty(result.Error) ? Json.GetObjectFromJson<FbMe>(result.Text) : null;
            if (me == null)
            {
                Logger.LogError("FB profile error: " + result.Error);
                Success = false;
                _isDone = true;
                return;
            }

            Response.DisplayName = me.first_name;
            Response.Picture = PictureUrl(me.picture);
            // An absent friends block or data array adds no entries, and the lists stay as they
            // were.
            if (me.friends != null && me.friends.data != null)
            {
                foreach (FbFriend friend in me.friends.data)
                {
                    // Friends with installed set to true go to Friends; all others go to
                    // NonAppFriends.
                    var entry = new FriendEntry { Uid = friend.id, Name = friend.name, Picture = PictureUrl(friend.picture) };
                    (friend.installed ? Response.Friends : Response.NonAppFriends).Add(entry);
                }
            }

            // The provider gets the same list instances as Response, so a later change to one
            // shows in the other.
            _parent.DisplayName = Response.DisplayName;
            _parent.Picture = Response.Picture;
            _parent.Friends = Response.Friends;
            _parent.NonAppFriends = Response.NonAppFriends;
            Success = true;
            _isDone = true;
        }

        private static string PictureUrl(FbPicture picture)
        {
            // A missing picture or picture data gives null instead of throwing.
            return picture == null || picture.data == null ? null : picture.data.url;
        }
    }
}
