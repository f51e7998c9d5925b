/*
 * Shows one friend in a list for sending lives. Load binds a FriendData, sets the name and a fixed
 * prompt, and starts loading the friend's profile picture. SetPic then fades that picture in over
 * the default one. Tapping the row toggles the checkbox with a short scale animation. A fetch
 * starts only while the row's object is active, and never after SetPic has run.
 */
using UnityEngine;

public class GiveLifeRow : RowBase<FriendData>
{
    #region Members
    public GameObject Checkbox;
    public GameObject DefaultFBPic;
    public GameObject PictureFrame;
    public UIButton RowButton;
    public GameObject Container;
    public GameObject ProfilePicContainer;
    public GameObject RowBg;
    public SpriteText PlayerName;
    public SpriteText Description;
    private bool _pictureRetrieved;
    private UnityEngine.Vector3 _originalToggleScale;
    #endregion
    
    #region MonoBehaviour methods
    public override void Awake()
    {
        base.Awake();
    }

    public override void Start()
    {
        base.Start();
        // The checkbox's scale is captured here so the check animation can return to it.
        _originalToggleScale = Checkbox.transform.localScale;
        RowButton.SetInputDelegate(OnRowButtonPressed);
    }

    public void OnEnable()
    {
        // Rows loaded while inactive skip the fetch, so enabling the row starts it.
        RetrievePicture();
    }

    public void OnDestroy()
    {
        // Removes the delegate added in Start.
        RowButton.RemoveInputDelegate(OnRowButtonPressed);
    }

    #endregion

    #region Public interface

    public override void Load(FriendData friend)
    {
        Data = friend;
        Container.SetActive(true);
        DefaultFBPic.SetActive(true);
        ProfilePicContainer.SetActive(false);
        RetrievePicture();
        PlayerName.Text = friend.Name;
        Description.Text = "Send them a life!";
    }
    #endregion

    #region Private interface

    private void RetrievePicture()
    {
        if(Data == null) return;
        if(!_pictureRetrieved && gameObject.activeSelf)
        {
            string pictureUrl = Data.Picture;
            // A missing picture falls back to a fixed default picture address.
            if(string.IsNullOrEmpty(Data.Picture))
            {
                pictureUrl = "http://graph.facebook.com/DragonAcademy/picture?type=large";
            }   
            StartCoroutine( WebUtils.GetPicFromUrl(pictureUrl, SetPic));            
        }        
    }

    public void SetPic(UnityEngine.Texture2D texture)
    {
        if(texture != null)
        {
            ProfilePicContainer.SetActive(true);
            SimpleSprite s = ProfilePicContainer.GetComponent<SimpleSprite>();
            s.SetTexture(texture);
            s.SetPixelDimensions(new UnityEngine.Vector2(texture.width, texture.height));
            s.SetLowerLeftPixel(new UnityEngine.Vector2(0, texture.height - 1));
            // The picture starts transparent and FadeInFBPic fades it to full over 0.45 s.
            ColorUtils.SetAlpha(ProfilePicContainer.renderer.material, 0f);
            ProfilePicContainer.SetActive(true);
            StartCoroutine(iTween.ValueTo(ProfilePicContainer,
                       iTween.Hash("name", "FadeInPic",
                                   "from", 0,
                                   "to", 1,
                                   "time", .5f*.9f,
                                   "easetype", iTween.EaseType.easeInExpo,
                                   "onUpdateTarget", gameObject,
                                   "onupdate", "FadeInFBPic")));
        }
        else
        {
            DefaultFBPic.SetActive(true);
        }
        // Marked retrieved even when the texture is null, so the default picture stays and no new
        // fetch starts.
        _pictureRetrieved = true;
    }

    public void OnRowButtonPressed(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE)
        {
            // Stops a running check tween so rapid taps start from a fresh scale.
            iTween.StopByName("CheckScaleTween");
            Checkbox.GetComponent<UIStateToggleBtn>().ToggleState();
            // State 0 pops in from 0.1 back to the saved scale; any other state snaps to 1.6.
            if (Checkbox.GetComponent<UIStateToggleBtn>().StateNum == 0)
            {
                Checkbox.transform.localScale = new UnityEngine.Vector3(.1f, .1f, 1);
                StartCoroutine(iTween.ScaleTo(Checkbox, iTween.Hash(
                    "name", "CheckScaleTween",
                    "scale", _originalToggleScale,
                    "time", .25f,
                    "easetype", iTween.EaseType.spring)));
            }
            else
            {
                Checkbox.transform.localScale = new UnityEngine.Vector3(1.6f, 1.6f, 1);
            }
        }
    }

    /// <summary>
    /// Called by name from the tween in SetPic, with alpha going from 0 to 1.
    /// </summary>
    private void FadeInFBPic(float textureAlpha)
    {
        ColorUtils.SetAlpha(ProfilePicContainer.renderer.material, textureAlpha);
    }

    #endregion
}
