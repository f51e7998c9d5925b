/*
 * Shows an invite card for one randomly chosen Facebook friend who is not yet in the app, and
 * hides itself when there is no such friend. Start picks the friend and shows a cached picture at
 * once if one exists. Otherwise it schedules a download by URL whose result goes to SetPic. SetPic
 * fades the picture in through iTween, which calls FadeInFBPic on each update. A tap sends an
 * invite to that friend, or opens a general invite dialog when no friend was picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientSDK.Renrevel;
using UnityEngine;

public class InviteFBFriendController : MonoBehaviour
{
    /// <summary>
    /// When true, the card shows even with no non-app friends and no friend is picked, so a tap
    /// opens the invite dialog instead.
    /// </summary>
    static bool TESTING_INVITE_BUTTON = false;

    public GameObject DefaultFBPic;
    public GameObject ProfilePicContainer;
    public GameObject PictureFrame;
    public SpriteText FriendName;
    public UIButton InviteButton;

    private FriendEntry _friendEntry;
    private string _fbPic;

    public void Start()
    {
        DefaultFBPic.SetActive(true);

        List<FriendEntry> nonAppFriends = ChaosSocial.Instance.GetNonAppFriendsFromProvider(ProviderType.FACEBOOK);
        if(nonAppFriends.Count > 0 || TESTING_INVITE_BUTTON)
        {
            if(!TESTING_INVITE_BUTTON)
            {
                // The integer Range excludes its upper bound, so with 3 friends the index is 0, 1
                // or 2.
                int randomNumber = UnityEngine.Random.Range(0, nonAppFriends.Count);
                _friendEntry = nonAppFriends[randomNumber];

                _fbPic = string.Empty;
                Texture2D texture = WebUtils.GetFBPicTexture(_friendEntry.Uid);
                if(texture == null)
                {
                    _fbPic = _friendEntry.Picture;
                    // The download starts through a short Invoke rather than inline, and
                    // LoadFBImage reads the _fbPic value set just above.
                    Invoke("LoadFBImage", 0.02f);
                }
                else
                {
                    SetPic(texture);
                }

                FriendName.Text = _friendEntry.Name;
            }

            InviteButton.SetInputDelegate(OnInvitePressed);
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }

    private void OnInvitePressed(ref POINTER_INFO ptr)
    {
        switch(ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.TAP:
                if(_friendEntry != null)
                {
                    FacebookRequests.Instance.SendInviteRequest(_friendEntry.Uid, null);
                }
                else
                {
                    StartCoroutine(DialogManager.Instance.ShowInviteMFS());
                }
                break;

            default:
                break;
        }
    }

    void LoadFBImage()
    {
        StartCoroutine(WebUtils.GetPicFromUrl(_fbPic, SetPic));
    }
    
    public void SetPic(Texture2D texture)
    {   
        if (texture != null)
        {
            SimpleSprite sprite = ProfilePicContainer.GetComponent<SimpleSprite>();
            sprite.SetTexture(texture);
            sprite.SetPixelDimensions(new Vector2(texture.width, texture.height));
            sprite.SetLowerLeftPixel(new Vector2(0, texture.height - 1));
            
            // Alpha starts at zero so that the 0-to-1 iTween value over 0.45 s, relayed to
            // FadeInFBPic, fades the picture in.
            ColorUtils.SetAlpha(ProfilePicContainer.renderer.material, 0f);
            ProfilePicContainer.SetActive(true);

            StartCoroutine(iTween.ValueTo(ProfilePicContainer, iTween.Hash(
                "name", "FadeInPic",
                "from", 0,
                "to", 1,
                "time", 0.45f,
                "easetype", iTween.EaseType.easeInExpo,
                "onUpdateTarget", gameObject,
                "onupdate", "FadeInFBPic"
                )));
            
            ProfilePicContainer.SetActive(true);
        }
        else
        {
            DefaultFBPic.SetActive(true);
        }
    }

    void FadeInFBPic(float textureAlpha)
    {
        ColorUtils.SetAlpha(ProfilePicContainer.renderer.material, textureAlpha);
    }
}
