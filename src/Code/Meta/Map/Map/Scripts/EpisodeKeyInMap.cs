/*
 * Shows a bobbing key on the map until the main campaign's unlock milestone is completed. Tapping
 * it makes the episodes glow and shows an alert, and the glow is removed once the alert finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EpisodeKeyInMap : BaseScript
{
	public UIButton KeyButton;
	
	public void Start()
	{
		MilestoneResult milestone = QuestUtils.GetMilestoneResultByCampaignLevelNumber("main", QuestController.CAMPAIGNS_UNLOCK_LEVEL);

		if (!milestone.IsCompleted)
		{
			ShowKey();
		} 
		else			
				this.gameObject.SetActive(false);
	}

	private void OnKeyPressed( ref POINTER_INFO ptr )
	{
		// Taps are ignored while another dialog is active, so the alert never opens over an open
		// dialog.
		if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && !BaseDialog.IsActive ) 
		{
			StartCoroutine("HandleKeyPress");
		}
	}
	
	private IEnumerator HandleKeyPress()
	{
		QuestEvent.FireEvent(new QuestEvent(QuestEventType.GLOW_EPISODES, null, null, null));
		string message = "[#000000]This looks like the key to unlock the [#FF0000]Book of Chapters[#000000]!";
		Analytics.TrackMapGuideView("book_key_clicked");
		IEnumerator alertMsg = DialogManager.Instance.ShowAlertMessage(string.Empty, message);
		// When ShowAlertMessage returns null, nothing is awaited and the unglow event fires right
		// away.
		if (alertMsg != null)
		{
			yield return StartCoroutine(alertMsg);
		}	
		QuestEvent.FireEvent(new QuestEvent(QuestEventType.UNGLOW_EPISODES, null, null, null));
	}
	
	private void ShowKey()
	{
		this.gameObject.SetActive(true);
		KeyButton.SetInputDelegate( new EZInputDelegate( OnKeyPressed ) );
		StartCoroutine(iTween.MoveBy(this.gameObject,
	    	iTween.Hash("y", 15, "speed" , 15, "loopType", "pingPong", "easetype", iTween.EaseType.easeInOutSine)));
	}
}
