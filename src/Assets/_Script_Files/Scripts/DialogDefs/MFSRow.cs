/*
 * A single friend row in the multi-select list. Load binds an entry, sets the checkbox from its
 * Selected flag, shows the default picture and starts a picture download. SetPic fades the
 * downloaded texture in through iTween, which calls FadeInFBPic each update. A tap flips the
 * checkbox, plays a bounce, and passes the friend's uid and new checked state to the entry's
 * callback, which the list dialog uses to add or remove that uid from its selection.
 */
using UnityEngine;
using System;
using ClientSDK.Renrevel;

/// <summary>
/// Row payload: the friend to show, whether it starts checked, and who to tell when it is toggled.
/// </summary>
public class MFSEntry
{
	public FriendEntry FriendData;
	public Action<string,bool> Callback;
	public bool Selected;
}

public class MFSRow : RowBase<MFSEntry>
{
	public GameObject Checkbox;
	public GameObject DefaultFBPic;
	public GameObject PictureFrame;
	public UIButton RowButton;

	public GameObject Container;
	public GameObject ProfilePicContainer;
	public GameObject RowBg;

	public SpriteText PlayerName;

	private bool		_pictureRetrieved;
	private Vector3		_originalToggleScale;
	private Action<string, bool> _callback;
	private string _picUrl;

	public override void Awake()
	{
		base.Awake();
	}

	public override void Start()
	{
		base.Start();

		// Cached here so the off-bounce in OnRowButtonPressed springs back to the prefab's own
		// scale; a tap before Start would tween to a zero vector.
		this._originalToggleScale = Checkbox.transform.localScale;
		RowButton.SetInputDelegate(OnRowButtonPressed);
	}

	public void OnEnable()
	{
		if ((this.PictureFrame != null) && (this._picUrl != null))
		{
			RetrievePicture();						// in case we didn't have all the data we needed when we were setup(e.g. in start)
		}
	}

	public void OnDestroy()
	{
		// Destroy out input delegates.
		RowButton.RemoveInputDelegate(OnRowButtonPressed);
	}

	public override void Load(MFSEntry entry)
	{
		// Data init.
		this.Data = entry;

		// Callback init.
		this._callback = entry.Callback;

		// Reset the scroll list row toggle state.
		Checkbox.GetComponent<UIStateToggleBtn>().SetToggleState( entry.Selected ? "Checked" : "Unchecked" );
		
		// Activate buttons only if user exists.
		this.Container.SetActive(true);

		// Handle username, etc.
		if (this.PictureFrame != null)
		{
			DefaultFBPic.SetActive(true);
			ProfilePicContainer.SetActive(false);
			
			// Cleared so RetrievePicture will fetch for the new friend even if this row already
			// finished a fetch.
			_pictureRetrieved = false;
			_picUrl = entry.FriendData.Picture;
			RetrievePicture();
		}
		this.PlayerName.Text = entry.FriendData.Name;
	}

	private void RetrievePicture()
	{
		if (this.Data == null)
		{
			return;
		}

		// Coroutines cannot start on an inactive GameObject, so an inactive row skips the fetch
		// and OnEnable retries it later using the stored _picUrl.
		if ((ProfilePicContainer != null) && (!_pictureRetrieved) && (gameObject.activeSelf))
		{
			// An entry with no picture address falls back to a fixed address instead.
			if (string.IsNullOrEmpty(_picUrl))
			{
				_picUrl = "http://graph.facebook.com/DragonAcademy/picture?type=large";
			}
			StartCoroutine(WebUtils.GetPicFromUrl(_picUrl, this.SetPic));
		}
		else if (ProfilePicContainer == null)
		{
			// With no container to show a picture in, the row is marked done so later calls do
			// nothing.
			_pictureRetrieved = true;
		}
	}

	public void SetPic(Texture2D texture)
	{		
		if (texture != null)
		{
			ProfilePicContainer.SetActive(true);
			SimpleSprite profilePicSprite = ProfilePicContainer.GetComponent<SimpleSprite>();
			profilePicSprite.SetTexture(texture);
			profilePicSprite.SetPixelDimensions(new Vector2(texture.width, texture.height));
			// Together with the pixel dimensions this frames the whole downloaded texture,
			// whatever its size.
			profilePicSprite.SetLowerLeftPixel(new Vector2(0f, texture.height-1));
			
			// Starts fully transparent; the 0.45 second tween then drives alpha from 0 to 1
			// through FadeInFBPic.
			ColorUtils.SetAlpha(ProfilePicContainer.renderer.material , 0.0f);
			ProfilePicContainer.SetActive(true);
			StartCoroutine(iTween.ValueTo(ProfilePicContainer, iTween.Hash("name","FadeInPic",
			                                                                "from", 0,
			                                                                "to", 1,
			                                                                "time", 0.45f,
			                                                                "easetype", iTween.EaseType.easeInExpo,
			                                                                "onUpdateTarget", gameObject,
			                                                                "onupdate", "FadeInFBPic" )));
		}
		else
		{
			// A failed download leaves the default picture showing; the fetch is still marked done
			// so it is not retried.
			DefaultFBPic.SetActive(true);
		}
		_pictureRetrieved = true;
	}

	public void OnRowButtonPressed(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{

			// On tap, stop toggle animation and quickly continue it.
			iTween.StopByName("CheckScaleTween");

			// Active button graphical toggle.
			Checkbox.GetComponent<UIStateToggleBtn>().ToggleState();

			// Fake a press-bounce animated effect for the toggle button.
			if (Checkbox.GetComponent<UIStateToggleBtn>().StateNum == 0)
			{	// ON -> OFF.
				// StateNum 0 after the toggle means it just turned off: shrink to 0.1, then spring
				// back to the cached scale over 0.25 seconds.
				Checkbox.transform.localScale = new Vector3(0.1f, 0.1f, 1.0f);
				StartCoroutine(iTween.ScaleTo(Checkbox,
											iTween.Hash(
												"name",        "CheckScaleTween",
												"scale",       this._originalToggleScale,
												"time",        0.25f,
												"easetype",    iTween.EaseType.spring
										)));
			}
			else
			{	// OFF -> ON
				Checkbox.transform.localScale = new Vector3(1.6f, 1.6f, 1.0f);
			}

			// Fire off the callback if we have one.
			if (_callback != null)
			{
				// Read after ToggleState, so the callback receives the new state, not the old one.
				bool state = (Checkbox.GetComponent<UIStateToggleBtn>().StateName == "Checked");
				_callback(this.Data.FriendData.Uid, state);
			}
		}
	}

	private void FadeInFBPic( float textureAlpha )
	{
		ColorUtils.SetAlpha(ProfilePicContainer.renderer.material , textureAlpha);
	}
}
