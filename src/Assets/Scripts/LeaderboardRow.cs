/*
 * Displays one leaderboard entry: rank, name, score with a star symbol in star mode, and a
 * Facebook picture. A friend's row also gets a heart button that sends a life. The owning list
 * calls the setters and then Load, which lays out the row and starts picture retrieval. A cached
 * texture shows at once; otherwise a download started through a short Invoke fades the picture in
 * through iTween. With faded edges, Update dims rows in two bands above and below the list's
 * centre.
 */
using System.Collections;
using System.Collections.Generic;
using ClientSDK.Renrevel;
using UnityEngine;

public class LeaderboardRow : RowBase<Account>
{
    public GameObject DefaultFBPic;
	public GameObject ProfilePicContainer;
	public GameObject PictureFrame;
	public GameObject LeaderboardPosition;
	public GameObject PlayerName;
	public GameObject PlayerScoreText;
	public UIButton SendLifeButton;
    public UIButton RowButton;
	public GameObject StarTotalSymbol;
	public UIStateToggleBtn RowBg;

    /// <summary>
    /// Captured in Load before any heart animation, so later animations can return the heart to its
    /// prefab layout.
    /// </summary>
    private Vector3 _originalHeartPosition;
    private Vector3 _originalHeartScale;

    private Account _account;
    private bool _sendLifeEnabled = true;
    private bool _fadeInPic = true;
    private string _fbPic;
	private int _position;
	private int _score;
	private bool _sortByStars = false;

    // Fading
    private bool _hasFadedEdges;
    private UIScrollList _parentList;
    private bool _faded;

	public override void Awake()
	{
		base.Awake();
	}
	
	public override void Start()
	{
	    base.Start();
	}

    /// <summary>
    /// Retrieves the picture again each time the row is re-enabled; before Load sets _account, this
    /// just shows the default picture.
    /// </summary>
    public void OnEnable()
    {
        RetrievePicture();
    }
    
    public void OnDestroy()
    {
    }

	public void SetPosition(int position)
	{
		_position = position;
	}
	
	public void SetSortByStars(bool sortByStars)
	{
		_sortByStars = sortByStars;
	}

    public void SetScore(int score)
    {
        _score = score;
    }

    public void SetParentList(UIScrollList parentList, bool hasFadedEdges = false)
    {
        _parentList = parentList;
        _hasFadedEdges = hasFadedEdges;
    }

    public void EnableSendLives(bool sendLifeEnabled)
    {
        _sendLifeEnabled = sendLifeEnabled;
    }

	/// <summary>
	/// SetPosition, SetScore and SetSortByStars must be called first, because their values are read
	/// here.
	/// </summary>
	public override void Load(Account account)
	{
		base.Data = account;
		_account = account;

        _originalHeartPosition = SendLifeButton.gameObject.transform.localPosition;
        _originalHeartScale = SendLifeButton.gameObject.transform.localScale;
        SendLifeButton.gameObject.SetActive(false);

        DefaultFBPic.SetActive(true);

		SpriteText position = LeaderboardPosition.GetComponent<SpriteText>();
		// The shown rank is one-based: a _position of 0 displays 1.
		position.Text = (_position + 1).ToString();

        // From position 9, shown as 10, the two-digit rank gets a smaller font and a moved label.
        if(_position > 8)
        {
            position.SetCharacterSize(80);
            position.transform.localPosition = new Vector3(254f, 43, position.transform.localPosition.z);
        }

        // Ensures a "facebook" entry exists so later FriendData["facebook"] lookups find the key;
        // this changes the passed Account object itself.
        if(_account.FriendData == null)
        {
            _account.FriendData = new System.Collections.Generic.Dictionary<string, FriendData>();
        }

        if(!account.FriendData.ContainsKey("facebook"))
        {
            account.FriendData["facebook"] = new FriendData();
        }

		string displayName = account.DisplayName;
		PlayerName.GetComponent<SpriteText>().Text = displayName == null ? "Player" : displayName;
		
		PlayerScoreText.GetComponent<SpriteText>().Text = _score.ToString();
		
		if(_sortByStars)
		{
			PlayerScoreText.transform.localPosition = new Vector3(440f, PlayerScoreText.transform.localPosition.y, PlayerScoreText.transform.localPosition.z);
			StarTotalSymbol.SetActive(true);
		}

		// Only friends' rows get a heart, and only when FacebookRequests allows another lives
		// request to that uid.
		if(account.Id != Account.Instance.Id)
		{
			RowBg.SetToggleState("friend");
			
			if(FacebookRequests.Instance.CanSend(FacebookRequestType.LIVES_REWARD, account.FriendData["facebook"].Uid))
			{
				_sendLifeEnabled = true;
				SendLifeButton.gameObject.SetActive(true);
				SendLifeButton.SetInputDelegate(OnSendLifePressed);
			}
		}
		else
		{
			RowBg.SetToggleState("player");
		}

        RetrievePicture();
	}

    void RetrievePicture()
    {
        // The cache is looked up by account Id. A miss marks the picture to fade in and schedules
        // a download from GetFBPicPath, while a hit shows the picture at once with no fade.
        if(_account != null && _account.FriendData != null && _account.FriendData["facebook"] != null)
        {
            _fbPic = string.Empty;
            Texture2D texture = WebUtils.GetFBPicTexture(_account.Id);
            if(texture == null)
            {
                _fadeInPic = true;
                _fbPic = WebUtils.GetFBPicPath(_account);
                Invoke("LoadFBImage", 0.02f);
            }
            else
            {
                _fadeInPic = false;
                SetPic(texture);
            }
        }
        else
        {
            DefaultFBPic.SetActive(true);
        }
    }
    
    private void LoadFBImage()
    {
        // The Invoke may fire after the row is destroyed or hidden; Unity's overloaded null check
        // covers destroyed rows, so only live, active rows download.
        if (this != null && gameObject.activeInHierarchy)
        {
            StartCoroutine(WebUtils.GetPicFromUrl(_fbPic, SetPic));
        }
    }
    
    public void SetPic(Texture2D texture)
    {     
        // A download can finish after the row is deactivated; such results are ignored and the
        // default picture is shown.
        if (texture != null && gameObject.activeSelf)
        {
            SimpleSprite sprite = ProfilePicContainer.GetComponent<SimpleSprite>();
            sprite.SetTexture(texture);
            sprite.SetPixelDimensions(new Vector2(texture.width, texture.height));
            sprite.SetLowerLeftPixel(new Vector2(0, texture.height-1));

            if(_fadeInPic)
            {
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
            }
            else
            {
                // With no fade the default picture hides at once; with a fade, FadeInFBPic hides
                // it once alpha passes 0.9.
                DefaultFBPic.SetActive(false);
            }

            ProfilePicContainer.SetActive(true);
        }
        else
        {
            DefaultFBPic.SetActive(true);
        }
    }

    void ShowHeart()
    {
        if (gameObject.activeSelf)
        {
            SendLifeButton.gameObject.transform.localScale = Vector3.zero;
            StartCoroutine(iTween.ScaleTo(SendLifeButton.gameObject, iTween.Hash(
                "scale", _originalHeartScale,
                "islocal", true,
                "time", 0.25f,
                "easetype", iTween.EaseType.spring
                )));
         }
    }

	private void OnSendLifePressed(ref POINTER_INFO ptr)
	{
		switch(ptr.evt)
		{
			case POINTER_INFO.INPUT_EVENT.TAP:
                if(_sendLifeEnabled)
                {
                    Analytics.TrackClick("leaderboard_heart_pressed");

                    // Cleared before sending so that further taps are ignored until
                    // HandleOnLifeSent sets it again.
                    _sendLifeEnabled = false;
                    FacebookRequests.Instance.SendMoreLivesReward(_account.FriendData["facebook"].Uid);
                 
                    // The heart pops from zero scale with a 0.25 s spring, then OnLifeSentSprung
                    // slides it 490 units left while shrinking it, then OnLifeSent hides it.
                    SendLifeButton.gameObject.transform.localScale = Vector3.zero;
                    StartCoroutine(iTween.ScaleTo(SendLifeButton.gameObject, iTween.Hash(
		                "scale", _originalHeartScale,
                        "islocal", true,
                        "time", 0.25f,
                        "easetype", iTween.EaseType.spring,
                        "onCompleteTarget", gameObject,
                        "oncomplete", "OnLifeSentSprung"
		            )));
                }
                break;
			default:
				break;
		}
	}

    void OnLifeSentSprung()
    {
        StartCoroutine(iTween.MoveTo(SendLifeButton.gameObject, iTween.Hash(
            "x", _originalHeartPosition.x - 490f,
            "islocal", true,
            "time", 1f,
            "easetype", iTween.EaseType.easeOutExpo,
            "onCompleteTarget", gameObject,
            "oncomplete", "OnLifeSent"
            )));
        StartCoroutine(iTween.ScaleTo(SendLifeButton.gameObject, iTween.Hash(
            "scale", Vector3.zero,
            "islocal", true,
            "time", 0.95f,
            "easetype", iTween.EaseType.easeOutExpo
            )));
    }

    void OnLifeSent()
    {
        SendLifeButton.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// After 2.5 s, restores the heart's original position and scale, allows sending again and pops
    /// the heart back in through ShowHeart.
    /// </summary>
    IEnumerator HandleOnLifeSent()
    {
        yield return new WaitForSeconds(2.5f);
        SendLifeButton.gameObject.transform.localPosition = _originalHeartPosition;
        SendLifeButton.gameObject.transform.localScale = _originalHeartScale;
        _sendLifeEnabled = true;
        ShowHeart();
    }
    
	void FadeInFBPic(float textureAlpha)
	{
		ColorUtils.SetAlpha(ProfilePicContainer.renderer.material, textureAlpha);

        if (textureAlpha > 0.9f)
        {
            DefaultFBPic.SetActive(false);
        }
	}

    /// <summary>
    /// A row dims to alpha 0.45 when its y lies between 280 and 400 units above or below the list's
    /// y, and returns to full alpha elsewhere; _faded limits the recursive change to once per
    /// crossing. With the list at y 0, a row at 300 dims, while rows at 450 or 100 do not.
    /// </summary>
    public void Update()
    {
        if (_hasFadedEdges && _parentList != null)
        {
            // Don't fade the top or bottom most rows
            if (GetRowIndex() != 0 && GetRowIndex() != _parentList.Count - 1)
            {
                if ((transform.position.y < _parentList.transform.position.y + 400f && transform.position.y > _parentList.transform.position.y + 280f) ||
                    (transform.position.y > _parentList.transform.position.y - 400f && transform.position.y < _parentList.transform.position.y - 280f))
                {
                    if (!_faded)
                    {
                        _faded = true;
                        ColorUtils.SetAlphaRecursively(transform, 0.45f);
                    }
                }
                else if (_faded)
                {
                    _faded = false;
                    ColorUtils.SetAlphaRecursively(transform, 1f);
                }
            }
        }
    }
}
