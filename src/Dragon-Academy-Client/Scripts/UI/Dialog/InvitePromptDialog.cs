/*
 * A yes-or-no dialog: OnInvite sends an invite request and returns true, OnClose returns false,
 * and both then close the dialog.
 */
using ClientSDK.Renrevel;

public class InvitePromptDialog : BaseDialog<bool, bool>
{
	#region BaseDialog<bool,bool> Members

	public override void Configure(bool data)
	{
	}

	#endregion

	public void OnInvite()
	{
		FacebookRequests.Instance.SendInviteRequest(null);
		_result = true;
		AnimateOut();
	}

	public void OnClose()
	{
		_result = false;
		AnimateOut();
	}
}
