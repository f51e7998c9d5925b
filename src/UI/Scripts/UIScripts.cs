/*
 * Base script helpers that instantiate a dialog prefab and record it as CurrentDialog. Each show
 * coroutine is wrapped in an AsyncRoutine so callers can await the dialog's output. A BlurEffect
 * on the main camera can also be toggled.
 */
using UnityEngine;

public class UIScript : BaseScript 
{
	/// <summary>
	/// Contains the currently visible (or being built) dialog. Dialogs should never overlap.
	/// </summary>
	public static BaseDialog CurrentDialog;
	public static bool DialogsEnabled = true;

	public BaseDialog<TInputData, TOutputData> CreateDialog<TInputData, TOutputData>(GameObject prefab)
	{
		GameObject go = (GameObject)Instantiate(prefab);
		// Every dialog starts at the world origin, whatever position the prefab holds.
		go.transform.position = new Vector3(0,0,0);
		BaseDialog<TInputData, TOutputData> dialog = go.GetComponent<BaseDialog<TInputData, TOutputData>>();
		// This overwrites any previous value without closing that dialog.
		CurrentDialog = dialog;
		return dialog;
	}
	
	public IAsyncRoutine<TOutputData> ShowModalDialog<TInputData, TOutputData>(GameObject prefab, TInputData input, bool anywhereCloses = false, bool isModal = true, bool limitInputToDialogs = true, float bgAlpha = -1f)
	{
		BaseDialog<TInputData, TOutputData> dialog = CreateDialog<TInputData, TOutputData>(prefab);
		// The third argument is 0 here, where ShowModalAlert passes showForSeconds; the alert
		// leaves the remaining options at their defaults.
		return new AsyncRoutine<TOutputData>(dialog.ShowModal(input, anywhereCloses, 0, isModal, limitInputToDialogs, bgAlpha));
	}

	public IAsyncRoutine<TOutputData> ShowModalAlert<TInputData, TOutputData>(GameObject prefab, float showForSeconds, TInputData input, bool anywhereCloses = false)
	{
		BaseDialog<TInputData, TOutputData> dialog = CreateDialog<TInputData, TOutputData>(prefab);
		return new AsyncRoutine<TOutputData>(dialog.ShowModal(input, anywhereCloses, showForSeconds));
	}
	
	public IAsyncRoutine<TOutputData> ShowNonModalDialog<TInputData, TOutputData>(GameObject prefab, TInputData input, bool limitInputToDialogs = true)
	{
		BaseDialog<TInputData, TOutputData> dialog = CreateDialog<TInputData, TOutputData>(prefab);
		return new AsyncRoutine<TOutputData>(dialog.ShowNonModal(input, limitInputToDialogs));
	}

	protected BlurEffect Blur
	{
		// The component is looked up on each access, so each toggle calls GetComponent twice.
		get { return Camera.main.GetComponent<BlurEffect>(); }
	}

	public void EnableBlur()
	{
		if (Blur != null)
		{
			Blur.enabled = true;
		}
	}

	public void DisableBlur()
	{
		if (Blur != null)
		{
			Blur.enabled = false;
		}
	}
}
