/*
 * Fills one leaderboard row for an account with its rank, name, score, profile picture and a
 * send-life heart. Init sets the row up and makes sure the account has a "facebook" FriendData
 * entry, because later lookups index that key directly. The picture is taken from a WebUtils cache
 * when one is there; otherwise it is downloaded after a short Invoke delay and handed to SetPic.
 * Tapping the heart sends a lives reward, then a chain of tween callbacks springs the heart, flies
 * it off and later restores it, while _sendLifeEnabled blocks repeat taps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardSlot : MonoBehaviour
{
    public GameObject ProfilePicContainer;
    public GameObject DefaultFBPic;
    public GameObject LeaderboardPosition;
    public GameObject PlayerName;
    public GameObject PlayerScoreText;
    public UIButton SendLifeButton;

    private bool _isFBConnected;
    /// <summary>
    /// Captured in Init before any tween moves the heart; HandleOnLifeSent puts the button back
    /// here after the fly-off.
    /// </summary>
    private Vector3 _originalHeartPosition;
    private Account _account;
    private string _fbPic;
    /// <summary>
    /// Cleared on a tap and set again only at the end of HandleOnLifeSent, so taps during the
    /// animation chain are ignored.
    /// </summary>
    private bool _sendLifeEnabled = true;

    public void Start()
    {   
    }

    public void Init(Account account, float position, int score)
    {
        _account = account;
        _originalHeartPosition = SendLifeButton.gameObject.transform.localPosition;      
        SendLifeButton.gameObject.SetActive(false);
        DefaultFBPic.SetActive(true);

        // position is zero-based, so 0 is shown as "1".
        LeaderboardPosition.GetComponent<SpriteText>().Text = (position + 1).ToString();

        // These two steps change the passed account itself, so the "facebook" lookups below and in
        // OnSendLifePressed cannot throw KeyNotFoundException.
        if(account.FriendData == null)
        {
            account.FriendData = new Dictionary<string, FriendData>();
        }

        if(!account.FriendData.ContainsKey("facebook"))
        {
            account.FriendData["facebook"] = new FriendData();
        }

        string displayName = account.DisplayName;
        PlayerName.GetComponent<SpriteText>().Text = displayName == null ? "Player" : displayName;
        PlayerScoreText.GetComponent<SpriteText>().Text = score.ToString();

        // The heart is enabled only for other players, so the local player never gets a send-life
        // button on their own row.
        if(account.Id != Account.Instance.Id)
        {
            SendLifeButton.gameObject.SetActive(true);
            SendLifeButton.AddInputDelegate(OnSendLifePressed);
        }

        if(account.FriendData != null && account.FriendData["facebook"] != null)
        {
            _fbPic = string.Empty;
            Texture2D pic = WebUtils.GetFBPicTexture(account.Id);
            // On a cache miss the picture path is resolved now, and the download coroutine starts
            // 0.02 s later through Invoke.
            if(pic == null)
            {
                _fbPic = WebUtils.GetFBPicPath(account);
                Invoke("LoadFBImage", 0.02f);
            }
            else
            {
                SetPic(pic);
            }  
        }
        else
        {
            DefaultFBPic.SetActive(true);
        }

        // CanSend decides whether the heart stays visible; ShowHeart sets it to zero scale and
        // springs it up to full size over 0.25 s.
        if(FacebookRequests.Instance.CanSend(FacebookRequestType.LIVES_REWARD, _account.FriendData["facebook"].Uid))
        {
            ShowHeart();
        }
        else
        {
            SendLifeButton.gameObject.SetActive(false);
        }
    }

    private void LoadFBImage()
    {
        StartCoroutine(WebUtils.GetPicFromUrl(_fbPic, SetPic));
    }

    public void SetPic(Texture2D texture)
    {
        // The cache is read before anything is stored, so null here means the texture is new. A
        // new texture is cached and faded in from alpha 0, while an already cached one appears at
        // once and hides the default picture.
        Texture2D pic = WebUtils.GetFBPicTexture(_account.Id);
        if(pic == null)
        {
            WebUtils.SetFBPicTexture(_account.Id, texture);
        }
        
        if(texture != null)
        {
            SimpleSprite sprite = ProfilePicContainer.GetComponent<SimpleSprite>();
            sprite.SetTexture(texture);
            sprite.SetPixelDimensions(new Vector2(texture.width, texture.height));
            // The pixel size is the whole texture and the lower-left pixel is the bottom row
            // (height - 1), so the sprite shows the entire image.
            sprite.SetLowerLeftPixel(new Vector2(0, texture.height - 1));

            if(pic == null)
            {
                ColorUtils.SetAlpha(ProfilePicContainer.renderer.material, 0.0f);

                StartCoroutine(iTween.ValueTo(ProfilePicContainer, iTween.Hash(
                            "name",           "FadeInPic",
                            "from",           0,
                            "to",             1,
                            "time",           0.45f,
                            "easetype",       iTween.EaseType.easeInExpo,
                            "onUpdateTarget", gameObject,
                            "onupdate",       "FadeInFBPic")));
            }
            else
            {
                DefaultFBPic.SetActive(false);
            }
            ProfilePicContainer.SetActive(true);
        }
        else
        {
            DefaultFBPic.SetActive(true);
        }
    }

    /// <summary>
    /// The onupdate target of the FadeInPic tween, called with values going from 0 to 1 over 0.45
    /// s.
    /// </summary>
    private void FadeInFBPic(float textureAlpha)
    {
        ColorUtils.SetAlpha(ProfilePicContainer.renderer.material, textureAlpha);
    }

    private void ShowHeart()
    {
        SendLifeButton.gameObject.transform.localScale = Vector3.zero;
        StartCoroutine(iTween.ScaleTo(SendLifeButton.gameObject, iTween.Hash(
                    "scale",      new Vector3(1, 1, 1),
                    "islocal",    true,
                    "time",       0.25f,
                    "easetype",   iTween.EaseType.spring)));
    }

    private void OnSendLifePressed(ref POINTER_INFO ptr)
    {
        if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && _sendLifeEnabled)
        {
            Analytics.TrackClick("leaderboard_heart_pressed");
            _sendLifeEnabled = false;
            FacebookRequests.Instance.SendMoreLivesReward(_account.FriendData["facebook"].Uid);
            SendLifeButton.gameObject.transform.localScale = Vector3.zero;
            StartCoroutine(iTween.ScaleTo(SendLifeButton.gameObject, iTween.Hash(
                "scale",            new Vector3(1, 1, 1),
                "islocal",          true,
                "time",             0.25f,
                "easetype",         iTween.EaseType.spring,
                "onCompleteTarget", gameObject,
                "oncomplete",       "OnLifeSentSprung")));
        }
    }

    /// <summary>
    /// Runs once the tap spring ends. The heart moves 100 units left and 100 up in local space over
    /// 1 s while shrinking to zero over 0.95 s, so it has vanished before the move completes and
    /// calls OnLifeSent.
    /// </summary>
    private void OnLifeSentSprung()
    {
        StartCoroutine(iTween.MoveTo(SendLifeButton.gameObject, iTween.Hash(
                "x",                _originalHeartPosition.x - 100,
                "y",                _originalHeartPosition.y + 100,
                "islocal",          true,
                "time",             1f,
                "easetype",         iTween.EaseType.easeOutExpo,
                "onCompleteTarget", gameObject,
                "oncomplete",       "OnLifeSent")));


        StartCoroutine(iTween.ScaleTo(SendLifeButton.gameObject, iTween.Hash(
                "scale",      Vector3.zero,
                "islocal",    true,
                "time",       0.95f,
                "easetype",   iTween.EaseType.easeOutExpo)));
    }

    private void OnLifeSent()
    {
        StartCoroutine("HandleOnLifeSent");
    }
    private IEnumerator HandleOnLifeSent()
    {
        // After 2.5 s the heart goes back to its first position, taps are allowed again and the
        // heart springs back into view.
        yield return new WaitForSeconds(2.5f);
        SendLifeButton.gameObject.transform.localPosition = _originalHeartPosition;
        _sendLifeEnabled = true;
        ShowHeart();
    }

    public void OnDestroy()
    {
        SendLifeButton.RemoveInputDelegate(OnSendLifePressed);
    }
}
