/*
 * Shows one inbox entry: a server message, a Facebook request, or, when loaded with null, the
 * trailing invite button. Load resets the row, since the list reuses the prefab, then calls
 * RetrievePicture. For requests that fetches the sender's or recipient's profile picture and fades
 * it in through SetPic and FadeInFBPic. For other messages it hides the picture and shifts the
 * text left and widens it, storing the original layout so a later Load can restore it. Tapping the
 * row toggles its checkbox with a scale animation.
 */
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using UnityEngine;

public class InboxRow : RowBase<IMessage>
{
	/// <summary>
	/// X position that name and description move to when a row has no picture.
	/// </summary>
	private const float CSR_OFFSET_X = -125f;

	/// <summary>
	/// Description width used while the layout is shifted.
	/// </summary>
	private const float CSR_MAX_WIDTH = 1080f;

	public GameObject Checkbox;

	public GameObject DefaultFBPic;

	public GameObject ProfilePicContainer;

	public GameObject PictureFrame;

	public GameObject SentIcons;

	public UIButton RowButton;

	public GameObject Container;

	public GameObject InviteButton;

	public GameObject RowBg;

	public SpriteText PlayerName;

	public SpriteText Description;

	private bool _isFBConnected;

	/// <summary>
	/// Stops RetrievePicture from starting another download once SetPic has run for the current
	/// data.
	/// </summary>
	private bool _pictureRetrieved;

	/// <summary>
	/// True while the text is moved to the no-picture layout and the original positions are held in
	/// the _original fields.
	/// </summary>
	private bool _layoutShifted;

	private float _originalNameX;

	private float _originalDescriptionX;

	private float _originalDescriptionMaxWidth;

	/// <summary>
	/// Captured in Start and used as the target scale of the checkbox spring animation.
	/// </summary>
	private Vector3 _originalToggleScale;

	public override void Awake()
	{
		base.Awake();
	}

	public override void Start()
	{
		base.Start();
		_originalToggleScale = Checkbox.transform.localScale;
		RowButton.SetInputDelegate(OnRowButtonPressed);
	}

	public void SetIsFacebookConnected(bool isFBConnected)
	{
		_isFBConnected = isFBConnected;
	}

	/// <summary>
	/// Tries the picture again on activation, since RetrievePicture skips the download while the
	/// row is inactive.
	/// </summary>
	public void OnEnable()
	{
		RetrievePicture();
	}

	public void OnDestroy()
	{
		RowButton.RemoveInputDelegate(OnRowButtonPressed);
	}

	public void OnInvite()
	{
		if (DragonAcademyController.InternetAvailability != DragonAcademyController.NetworkStatus.OFFLINE)
		{
			FacebookRequests.Instance.SendInviteRequest(null);
		}
	}

	/// <summary>
	/// A null message turns the row into the invite button and returns before any other reset.
	/// Otherwise it unchecks the box, restores any shifted layout, clears the picture flag so a new
	/// download can start, and shows the icon state named by message.Icon, or hides the icons when
	/// Icon is empty.
	/// </summary>
	public override void Load(IMessage message)
	{
		Data = message;
		if (message == null)
		{
			InviteButton.SetActive(true);
			Container.SetActive(false);
			return;
		}
		InviteButton.SetActive(false);
		Container.SetActive(true);
		Checkbox.GetComponent<UIStateToggleBtn>().SetToggleState("Unchecked");
		DefaultFBPic.SetActive(true);
		PictureFrame.SetActive(true);
		if (_layoutShifted)
		{
			Vector3 namePosition = PlayerName.transform.localPosition;
			namePosition.x = _originalNameX;
			PlayerName.transform.localPosition = namePosition;
			Vector3 descriptionPosition = Description.transform.localPosition;
			descriptionPosition.x = _originalDescriptionX;
			Description.transform.localPosition = descriptionPosition;
			Description.maxWidth = _originalDescriptionMaxWidth;
			_layoutShifted = false;
		}
		ProfilePicContainer.SetActive(false);
		_pictureRetrieved = false;
		RetrievePicture();
		PlayerName.Text = message.Title;
		Description.Text = message.Message;
		string icon = message.Icon;
		if (!string.IsNullOrEmpty(icon))
		{
			SentIcons.SetActive(true);
			SentIcons.GetComponent<UIStateToggleBtn>().SetToggleState(message.Icon);
			SentIcons.GetComponent<UIStateToggleBtn>().EnableToggleState(false);
		}
		else
		{
			SentIcons.SetActive(false);
		}
	}

	private void RetrievePicture()
	{
		if (Data == null)
		{
			return;
		}
		// A download needs a Facebook request on a connected row that has no picture yet and is
		// active; a download starts for every friend whose Facebook uid matches the sender or the
		// recipient, and a friend with no picture gets a fixed fallback address.
		if (Data is FacebookRequest && _isFBConnected && !_pictureRetrieved && base.gameObject.activeSelf)
		{
			FacebookRequest facebookRequest = (FacebookRequest)Data;
			if (ChaosSocial.Instance.Friends != null)
			{
				foreach (Account friend in ChaosSocial.Instance.Friends)
				{
					if (friend.FriendData.ContainsKey("facebook") && (friend.FriendData["facebook"].Uid == facebookRequest.SenderId || friend.FriendData["facebook"].Uid == facebookRequest.RecipientId))
					{
						string pictureUrl = friend.FriendData["facebook"].Picture;
						if (pictureUrl == string.Empty || pictureUrl == null)
						{
							pictureUrl = "http://graph.facebook.com/DragonAcademy/picture?type=large";
						}
						StartCoroutine(WebUtils.GetPicFromUrl(pictureUrl, SetPic));
					}
				}
			}
		}
		else
		{
			// A request row that fails those conditions is left as it is; only non-request
			// messages take the no-picture layout.
			if (Data is FacebookRequest)
			{
				return;
			}
			DefaultFBPic.SetActive(false);
			PictureFrame.SetActive(false);
			// The original positions are saved only on the first shift, so repeated calls do not
			// overwrite them with the shifted values.
			if (!_layoutShifted)
			{
				_originalNameX = PlayerName.transform.localPosition.x;
				_originalDescriptionX = Description.transform.localPosition.x;
				_originalDescriptionMaxWidth = Description.maxWidth;
				_layoutShifted = true;
			}
			Vector3 localPosition = PlayerName.transform.localPosition;
			localPosition.x = CSR_OFFSET_X;
			PlayerName.transform.localPosition = localPosition;
			localPosition = Description.transform.localPosition;
			localPosition.x = CSR_OFFSET_X;
			Description.transform.localPosition = localPosition;
			Description.maxWidth = CSR_MAX_WIDTH;
		}
	}

	/// <summary>
	/// A texture gets its full size and a lower-left pixel of (0, height - 1), starts at alpha 0
	/// and fades to 1 over 0.45 seconds, with each tween step calling FadeInFBPic by name. A null
	/// texture shows the default picture. Either way the picture counts as retrieved.
	/// </summary>
	public void SetPic(Texture2D texture)
	{
		if (texture != null)
		{
			SimpleSprite sprite = ProfilePicContainer.GetComponent<SimpleSprite>();
			sprite.SetTexture(texture);
			sprite.SetPixelDimensions(new Vector2(texture.width, texture.height));
			sprite.SetLowerLeftPixel(new Vector2(0f, texture.height - 1));
			ColorUtils.SetAlpha(ProfilePicContainer.renderer.material, 0f);
			ProfilePicContainer.SetActive(true);
			StartCoroutine(iTween.ValueTo(ProfilePicContainer, iTween.Hash("name", "FadeInPic", "from", 0, "to", 1, "time", 0.45f, "easetype", iTween.EaseType.easeInExpo, "onUpdateTarget", base.gameObject, "onupdate", "FadeInFBPic")));
			ProfilePicContainer.SetActive(true);
		}
		else
		{
			DefaultFBPic.SetActive(true);
		}
		_pictureRetrieved = true;
	}

	public void OnRowButtonPressed(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			// Stops any running checkbox tween so a quick second tap starts from a known scale.
			iTween.StopByName("CheckScaleTween");
			Checkbox.GetComponent<UIStateToggleBtn>().ToggleState();
			int stateNum = Checkbox.GetComponent<UIStateToggleBtn>().StateNum;
			// In state index 0 the box snaps to 0.1 scale and springs back to its original scale
			// over 0.25 seconds; any other state sets a fixed 1.6 scale.
			if (stateNum == 0)
			{
				Checkbox.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
				StartCoroutine(iTween.ScaleTo(Checkbox, iTween.Hash("name", "CheckScaleTween", "scale", _originalToggleScale, "time", 0.25f, "easetype", iTween.EaseType.spring)));
			}
			else
			{
				Checkbox.transform.localScale = new Vector3(1.6f, 1.6f, 1f);
			}
		}
	}

	private void FadeInFBPic(float textureAlpha)
	{
		ColorUtils.SetAlpha(ProfilePicContainer.renderer.material, textureAlpha);
	}
}
