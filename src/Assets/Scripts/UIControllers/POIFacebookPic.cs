/*
 * Shows a player's profile picture on a marker. Init stacks the frame, picture and placeholder in
 * depth according to picIndex and shows the placeholder. With no account it switches to an empty
 * state. With an account it shows the player's name and picture: a texture already cached for the
 * account Id is used at once, and otherwise the picture is fetched after a short delay through
 * WebUtils.GetPicFromUrl, which calls SetPic. SetPic caches the first texture for each account and
 * fades a new picture in over 0.45 seconds, using iTween callbacks that end by hiding the
 * placeholder.
 */
using System;
using ChaosUnity.ProtoUI;
using UnityEngine;

public class POIFacebookPic : MonoBehaviour
{
  public GameObject ProfilePicContainer;
	public GameObject PlayerFrame;
  public GameObject DefaultFBPic;
  public GameObject FBPicNeeded = null;
  public GameObject PlayerName;
  
  private int _picIndex;
  private Account _account;
  private string _fbPic;
  public void Start() {}
  
  public void Init (Account account, int picIndex, string level = "Default")
  {
    // An inactive object returns before storing the account or index, so later calls such as
    // SetPic can't find an account.
    if( !gameObject.activeSelf )
      return;      
    
    _picIndex = picIndex;
    _account = account;
    
    // Each picIndex gets its own band of 10 depth units; for example, index 2 puts the frame at
    // -30, the picture at -29 and the placeholder at -28.
    PlayerFrame.transform.localPosition = new Vector3(0f, 0f, (float)(-10 - (_picIndex * 10)));
    ProfilePicContainer.transform.localPosition = new Vector3(0f, 0f, (float)(-9 - (_picIndex * 10)));
    DefaultFBPic.transform.localPosition = new Vector3(0f, 0f, (float)(-8 - (_picIndex * 10)));
    SceneUtils.SetLayerRecursively(DefaultFBPic.transform, level);

    ProfilePicContainer.SetActive(false);
    PlayerName.SetActive(false);
    DefaultFBPic.SetActive(true);

    
    // no account data available - use default placeholder
    if( _account == null )
    {
      this.SetupEmpty();
    }
      
    // set up Facebook profile image
    else
    {
      // Makes sure FriendData has a facebook entry before it is read below.
      if(_account.FriendData == null)
      {
        _account.FriendData = new System.Collections.Generic.Dictionary<string, FriendData>();
      }
         
      if(!_account.FriendData.ContainsKey("facebook"))
      {  
        _account.FriendData["facebook"] = new FriendData();
      }
          
      string name = _account.DisplayName;
      // A null display name is shown as "Player".
      PlayerName.GetComponent<SpriteText>().Text = name == null ? "Player" : name;
      
      if( _account.FriendData != null && _account.FriendData["facebook"] != null )
      {
        this._fbPic = String.Empty;

        // Textures are cached by account Id, so a picture already fetched for this account is
        // reused without a download.
        Texture2D tex = WebUtils.GetFBPicTexture(account.Id);
        if (tex == null)
        {
          this._fbPic = WebUtils.GetFBPicPath( account );
          // Invoke calls LoadFBImage by name after 0.02 seconds, and it reads the _fbPic path
          // stored just above.
          Invoke( "LoadFBImage", 0.02f);
        }
        else
        {
          SetPic(tex);
        }
      }
      // Facebook data is missing - use default placeholder
      else
      {
        DefaultFBPic.SetActive( true );
      }
    }
  }
  
  public void SetupDefault()
  {
    // Uses fixed depths that don't depend on picIndex, and shows "Player" as the name.
    PlayerFrame.transform.localPosition = new Vector3(0f, 0f, -10f);
    ProfilePicContainer.transform.localPosition = new Vector3(0f, 0f, -8f);

    DefaultFBPic.SetActive(true);
    ProfilePicContainer.SetActive(false);
    PlayerName.GetComponent<SpriteText>().Text = "Player";
    PlayerName.SetActive(true);
  }
  
  private void LoadFBImage()
  {
    StartCoroutine(WebUtils.GetPicFromUrl(_fbPic, SetPic));
  }
  
  private void SetupEmpty()
  {
    PlayerName.gameObject.SetActive(false);
    DefaultFBPic.SetActive(false);
    ProfilePicContainer.SetActive(false);
    
    if( FBPicNeeded != null )
    {
      FBPicNeeded.SetActive(true);
    }
  }
  
  public void SetPic(Texture2D texture)
  {
    // The cache is read before it is written, so a null curTexture means this is the first picture
    // for the account, and that choice controls the fade below.
    Texture2D curTexture = WebUtils.GetFBPicTexture(_account.Id);
    
    if(curTexture == null)
    {
      WebUtils.SetFBPicTexture(_account.Id, texture);
    }
    
    if(texture != null)
    {
      SimpleSprite simpleSprite = ProfilePicContainer.GetComponent<SimpleSprite>();  
      simpleSprite.SetTexture(texture);
      simpleSprite.SetPixelDimensions(new Vector2((float)texture.width, (float)texture.height));
      simpleSprite.SetLowerLeftPixel(new Vector2(0f, (float)(texture.height-1)));
      
      // fade in from placeholder
      if( curTexture == null )
      {      
        // The picture starts fully transparent and iTween raises its alpha from 0 to 1 through
        // FadeInFBPic; the placeholder stays visible until FadedInPic hides it.
        ColorUtils.SetAlpha( ProfilePicContainer.renderer.material, 0.0f );
        StartCoroutine(iTween.ValueTo( ProfilePicContainer, iTween.Hash("name","FadeInPic","from",0,"to",1,"time",0.45f,"easetype",iTween.EaseType.easeInExpo, "onUpdateTarget",this.gameObject, "onupdate","FadeInFBPic", "oncomplete","FadedInPic")));
      }
      // swapping existing pic - no fade needed
      else
      {
        DefaultFBPic.SetActive(false);
      }

      ProfilePicContainer.SetActive( true );
    }
    else
    {
      // A null texture leaves the placeholder showing in place of the picture.
      DefaultFBPic.SetActive( true );
    }
  }
  
  private void FadeInFBPic(float textureAlpha)
  {
		ColorUtils.SetAlpha(ProfilePicContainer.renderer.material, textureAlpha);
  }
  
  private void FadedInPic()
  {
    DefaultFBPic.SetActive(false);
  }

}
