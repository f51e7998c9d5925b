using UnityEngine;
using System.Collections;
using ClientSDK.Utils;

public class MapDownloadDialogData
{
	public bool Downloading;

	/// <summary>
	/// Initializes a new instance of the <see cref="MapDownloadDialogData"/> class.
	/// </summary>
	/// <param name="downloading">If set to <c>true</c> downloading.</param>
	public MapDownloadDialogData(bool downloading)
	{
		this.Downloading = downloading;
	}
}

public class MapDownloadDialog : BaseDialog<MapDownloadDialogData, bool>
{
	private const float X_POS = 160.0f;

	public GameObject Frame;

	public GameObject Headmaster;
	public SpriteText FetchingText;
	public SpriteText FailText;
	public UIButton CloseButton;
	public GameObject TryAgainButton;

	protected string _message = "Fetching The Next Map";
	protected string _fail    = "Unable to download the next map.";

	private bool _animate;

	/// <summary>
	/// Configure the specified dialog with the information from the data.
	/// </summary>
	/// <param name="data">Dialog configuration data.</param>
	public override void Configure(MapDownloadDialogData data)
	{
		// Started before the branch, so the headmaster pops in for both the downloading and the
		// failure views.
		this.StartCoroutine(ShowHeadmaster());

		if (data.Downloading)
		{
			FetchingText.gameObject.SetActive(true);
			FailText.gameObject.SetActive(false);
			TryAgainButton.gameObject.SetActive(false);
			CloseButton.gameObject.SetActive(false);

			this.StartCoroutine(AnimateText());
		}
		else
		{
			FetchingText.gameObject.SetActive(false);
			FailText.gameObject.SetActive(true);
			TryAgainButton.SetActive(true);
			CloseButton.gameObject.SetActive(true);

			FailText.Text = _fail + " Please make sure you are online and try again.";
		}

		SceneUtils.SetLayerRecursively(this.transform, LayerMask.NameToLayer("Dialogs"));
	}

	/// <summary>
	/// Animates the text with the proper number of dots.
	/// </summary>
	private IEnumerator AnimateText()
	{
		_animate = true;
		int count = 0;
		while (_animate)
		{
			string text = _message;
			for (int i = 0; i < count; ++i)
			{
				text += ".";
			}

			this.FetchingText.Text = text;
			// count cycles 0, 1, 2, 3, so the text shows zero to three dots, one step every 0.34
			// s.
			count = count >= 3 ? 0 : count + 1;
			yield return new WaitForSeconds(0.34f);
		}
	}

	/// <summary>
	/// Shows the headmaster.
	/// </summary>
	/// <returns>The headmaster.</returns>
	private IEnumerator ShowHeadmaster()
	{
		yield return new WaitForSeconds(0.2f);

		// Store our original location and start off hidden.
		Headmaster.transform.localScale = Vector3.zero;
		Headmaster.SetActive(true);

		this.StartCoroutine( 
			iTween.ScaleTo(Headmaster,
						   iTween.Hash("scale",     new Vector3(1.0f,1.0f,1.0f),
									   "islocal",   true,
									   "time",      0.35f,
									   "easetype",  iTween.EaseType.spring)));
	}

	public override void AnimateIn()
	{
		GlobalAudio.Play("Headmaster_PopIn");
		base.AnimateIn();
	}

	/// <summary>
	/// Hide the dialog
	/// </summary>
	public override void AnimateOut()
	{
		// Cleared first so AnimateText leaves its loop after its current wait.
		_animate = false;

		// Closes through OnClick instead of base.AnimateOut.
		this.OnClick();
	}

	private void OnTryAgain()
	{
		// True on this path, false from OnExit. Both also stop the dots animation through
		// AnimateOut.
		_result = true;
		AnimateOut();
	}

	private void OnExit()
	{
		_result = false;
		AnimateOut();
	}
}
