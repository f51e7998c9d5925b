using System.Collections;
using UnityEngine;

/// <summary>
/// Base of every dialog: how it opens on the dialog stack, animates in and out, and closes.
/// </summary>
public abstract class BaseDialog : BaseScript
{
	private const float DEFAULT_BG_ALPHA = 0.5f;

	/// <summary>
	/// True while any dialog is open.
	/// </summary>
	public static bool IsActive
	{
		get { return DialogManager.TopDialog != null; }
	}

	protected float _scale = 1f;

	private bool _closed;
	private bool _closing;

	public bool IsClosed { get { return _closed; } }
	public bool AnywhereCloses { get; private set; }
	public bool IsModal { get; private set; }
	public bool LimitsInput { get; private set; }
	public float BackgroundAlpha { get; private set; }

	/// <summary>
	/// Scale the dialog is shown at; AnimateIn applies it.
	/// </summary>
	public void SetScale(float scale)
	{
		_scale = scale;
	}

	/// <summary>
	/// Puts the dialog on top of the dialog stack, on the Dialogs layer.
	/// </summary>
	protected void Open(bool anywhereCloses, bool isModal, bool limitInputToDialogs, float bgAlpha)
	{
		_closed = false;
		_closing = false;
		AnywhereCloses = anywhereCloses;
		IsModal = isModal;
		LimitsInput = limitInputToDialogs;
		BackgroundAlpha = bgAlpha < 0f ? DEFAULT_BG_ALPHA : bgAlpha;
		gameObject.SetActive(true);
		SceneUtils.SetLayerRecursively(transform, "Dialogs");
		DialogManager.Open(this);
	}

	/// <summary>
	/// Shows the dialog: it pops in to its scale.
	/// </summary>
	public virtual void AnimateIn()
	{
		gameObject.SetActive(true);
		transform.localScale = Vector3.zero;
		StartCoroutine(iTween.ScaleTo(gameObject, iTween.Hash(
			"scale", new Vector3(_scale, _scale, 1f),
			"islocal", true,
			"time", 0.3f,
			"easetype", iTween.EaseType.spring)));
	}

	/// <summary>
	/// Hides the dialog: it shrinks away, then closes.
	/// </summary>
	public virtual void AnimateOut()
	{
		if (_closing || _closed)
		{
			return;
		}
		_closing = true;
		StartCoroutine(AnimateOutCo());
	}

	private IEnumerator AnimateOutCo()
	{
		yield return StartCoroutine(iTween.ScaleTo(gameObject, iTween.Hash(
			"scale", Vector3.zero,
			"islocal", true,
			"time", 0.2f,
			"easetype", iTween.EaseType.easeInExpo)));
		OnClick();
	}

	/// <summary>
	/// The click that dismisses the dialog: it closes at once, handing its result to whoever waits on it.
	/// </summary>
	public void OnClick()
	{
		Dispose();
	}

	/// <summary>
	/// Android back key: closes the dialog.
	/// </summary>
	public virtual void BackButtonPressed()
	{
		AnimateOut();
	}

	/// <summary>
	/// Closes the dialog and destroys it.
	/// </summary>
	public virtual void Dispose()
	{
		if (_closed)
		{
			return;
		}
		Detach();
		Destroy(gameObject);
	}

	public virtual void OnDestroy()
	{
		if (!_closed)
		{
			Detach();
		}
	}

	private void Detach()
	{
		_closed = true;
		DialogManager.Close(this);
		if (UIScript.CurrentDialog == this)
		{
			UIScript.CurrentDialog = DialogManager.TopDialog;
		}
	}
}

/// <summary>
/// A dialog configured with TInput that hands back a TOutput when it closes.
/// </summary>
public abstract class BaseDialog<TInput, TOutput> : BaseDialog
{
	/// <summary>
	/// What the dialog hands back when it closes.
	/// </summary>
	protected TOutput _result;

	public abstract void Configure(TInput data);

	/// <summary>
	/// Shows the dialog and runs until it closes; the last thing it yields is the result.
	/// An alert (showForSeconds above 0) closes by itself after that time.
	/// </summary>
	public IEnumerator ShowModal(TInput input, bool anywhereCloses = false, float showForSeconds = 0f, bool isModal = true, bool limitInputToDialogs = true, float bgAlpha = -1f)
	{
		Open(anywhereCloses, isModal, limitInputToDialogs, bgAlpha);
		Configure(input);
		if (!IsClosed)
		{
			AnimateIn();
		}

		float closeAt = Time.time + showForSeconds;
		bool timedOut = false;
		while (!IsClosed && this != null)
		{
			if (showForSeconds > 0f && !timedOut && Time.time >= closeAt)
			{
				timedOut = true;
				AnimateOut();
			}
			yield return null;
		}
		yield return _result;
	}

	/// <summary>
	/// Shows the dialog without a backdrop: what lies behind it still takes input.
	/// </summary>
	public IEnumerator ShowNonModal(TInput input, bool limitInputToDialogs = true)
	{
		return ShowModal(input, false, 0f, false, limitInputToDialogs, -1f);
	}
}
