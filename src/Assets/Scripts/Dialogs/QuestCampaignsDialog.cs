/*
 * A campaign picker. Configure fires an event to stop unlocked episodes pulsing, hooks Close and
 * fills a scroll list in a coroutine, one row per cached campaign. Tapping a row closes on the
 * current campaign, or switches to an unlocked campaign whose assets are ready. Otherwise it
 * closes and returns the selected campaign as the result.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClientSDK.Renrevel;

public class CampaignDialogInputData
{
	public CampaignDialogInputData() { }
}

public class QuestCampaignsDialog : BaseDialog<CampaignDialogInputData, Campaign>
{
	#region Inspector
	public UIScrollList List;
	public GameObject 	CampaignRow;
	public UIButton 	CloseButton;
	
	private static bool TestingScroll = false;
	#endregion

	#region Dialog API
	public override void Configure (CampaignDialogInputData data)
	{	
		// un-pulsate episodes if any are pulsating because they unlocked
		QuestEvent.FireEvent(new QuestEvent(QuestEventType.UNGLOW_EPISODES, null, null, null));
		
		CloseButton.AddInputDelegate(OnClosePressed);
		
		StartCoroutine(LoadList());
		
		Analytics.TrackView("campaign_select", string.Empty);
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		
		CloseButton.RemoveInputDelegate(OnClosePressed);
	}
	
	private IEnumerator LoadList()
	{
		List.ClearList(true);
		
		// The loop yields a frame whenever the slicer's CheckAndReset returns true, spreading row
		// creation across frames.
		TimeSlicer slicer = new TimeSlicer(0.05f);

		List<Campaign> campaigns = DataCache.Find<Campaign>().ToList();
		for (int i = 0; i < campaigns.Count; i++)
		{
			IUIListObject obj = List.CreateItem(this.CampaignRow);
			CampaignRow row = obj.gameObject.GetComponent<CampaignRow>();
			row.SetRowIndex(i);
			row.Load(campaigns[i]);
			
			CampaignHistory campaignHistory = QuestUtils.GetCampaignHistory(campaigns[i]);
			
			row.RowButton.AddInputDelegate(OnRowButtonPressed);
			row.PlayButton.AddInputDelegate(OnRowButtonPressed);
			
			// The lock icon shows only for campaigns that are neither current nor unlocked.
			if(QuestController.CurrentCampaign.Id != campaigns[i].Id && !campaignHistory.IsUnlocked)
					row.UnlockIcon.SetActive(true);
			
			if (slicer.CheckAndReset())
				yield return null;
		}
		
		// Scroll wheel speed grows with the count, so 4 campaigns give 4 / 0.2 = 20, and an empty
		// list falls back to 100.
		List.scrollWheelFactor = (campaigns.Count > 0) ? campaigns.Count / 0.2f : 100.0f;
		
		yield return null;
	}
	
	private void OnRowButtonPressed(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			if (ptr.targetObj.Data == null)
				return;
			
			Campaign c = ptr.targetObj.Data as Campaign;
			CampaignHistory h = QuestUtils.GetCampaignHistory(c);
			
			if (QuestController.CurrentCampaign.Id == c.Id)
			{
				AnimateOut();	
			}
			else if (CampaignAssets.Instance.HasMinimumRequired(c.Id) && h.IsUnlocked)
			{
				// On this path no result is set and AnimateOut is not called.
				SceneTransition.SwitchCampaign(c);
			}
			else
			{
				// If we can't view campaign, send it back so the callback can see which one the player selected
				_result = c;	
				AnimateOut();
			}
			
			Analytics.TrackCampaignClick(c.Id);
		}
	}
	
	
	private void OnClosePressed(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			AnimateOut();
		}
	}
	
	public override void AnimateOut ()
	{
		OnClick();
	}
	#endregion
}
