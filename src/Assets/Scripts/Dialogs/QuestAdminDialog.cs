/*
 * An admin tool that lays out every milestone of the current campaign as a grid of tappable POIs,
 * one row per quest. On a tap, it marks progress up to that milestone in the account's campaign
 * history, records it as the last game and loads the Quests scene. Each POI button carries a
 * dictionary of its quest, milestone and their row and column indexes, which OnPOIPressed reads
 * back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ClientSDK.Renrevel;

public class QuestAdminDialogData
{
	public QuestAdminDialogData() { }
}

public class QuestAdminDialog : BaseDialog<QuestAdminDialogData, bool>
{
	private const float POI_SPACING = 75f;
	private const float ROW_SPACING = 100f;
	private const float X_POS		= 0f;
	
	/// <summary>
	/// False resets the tapped milestone to unplayed; true completes it as well.
	/// </summary>
	private static bool COMPLETE_TARGET_POI = false;
	
	#region Inspector
	public GameObject 	QuestPOIPrefab;
	public UIButton 	CloseButton;
	#endregion 
	
	#region Private Members
	private int _questIndexToSave;
	private int _milestoneIndexToSave;
	private Quest _selectedQuest;
	private Milestone _selectedMilestone;
	#endregion
	
	#region Protected Members
	/// <summary>
	/// Holds every POI Configure creates, so DestroyPOIs can unhook and destroy them.
	/// </summary>
	public List<GameObject> _poiObjects;
	#endregion
	
    #region Dialog Interface
	
	private static int COMPLETED_STAR_COUNT = 2;
	
	public override void Configure (QuestAdminDialogData data)
	{
		// The grid starts at (-540, 600), with each milestone 75 units right and each quest row
		// 100 units lower. So quest index 2, milestone index 3 sits at (-315, 400).
		float x = -540f;
		float posX = x;
		
		float y = 600f;
				
		int quest_row_index = 0;
		int mst_col_index = 0;
		
		foreach (Quest q in QuestController.CurrentCampaign.Quests)
		{
			mst_col_index = 0;
			
			foreach (Milestone m in q.Milestones)
			{
				GameObject newPOI = (GameObject) Instantiate(QuestPOIPrefab);
				
				newPOI.transform.parent = this.transform;
				SceneUtils.SetLayerRecursively(newPOI.transform, LayerMask.NameToLayer("Dialogs"));
				
				MilestonePOI poi = newPOI.GetComponent<MilestonePOI>();
				poi.SetLocked(false);
				poi.Quest = q;
				poi.Milestone = m;
				
				poi.LevelNumText.gameObject.SetActive(true);
				
				// Store data
				Dictionary<string, object> poiData = new Dictionary<string, object>();
				poiData["quest"] = q;
				poiData["questIndex"] = quest_row_index;
				poiData["milestone"] = m;
				poiData["milestoneIndex"] = mst_col_index;
				poi.Button.data = poiData;
				
				// Set callback
				poi.Button.SetInputDelegate(OnPOIPressed);
				
				if (m!= null && m.Level != null)
				{
					poi.LevelNumText.Text = m.Level.Id;	
				}
				
				newPOI.transform.localPosition = new Vector3(posX, y, -30f);
				posX += POI_SPACING;
				
				mst_col_index++;
				
				_poiObjects.Add(newPOI);
			}
			
			posX = x;
			y -= ROW_SPACING;
			
			quest_row_index++;
		}

		// Place map dialog beneath quest POIs
		Vector3 pos = Camera.main.ViewportToWorldPoint(new Vector3(1f, 0.5f, 1f));
		// Only the y of the main camera's mid-height viewport point is used, lifted by 150.
		this.transform.localPosition = new Vector3(0f, pos.y + 150f, 0f);
		base.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
		
		// Ensure all GOs are on Dialogs layer
		SceneUtils.SetLayerRecursively(this.transform, LayerMask.NameToLayer("Dialogs"));
		
		CloseButton.SetInputDelegate(OnClosePressed);
	}
	
	private void OnClosePressed(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			AnimateOut();
		}
	}
	#endregion
	
	private void OnPOIPressed(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			UIButton b = ptr.targetObj as UIButton;
			Dictionary<string, object> data = b.Data as Dictionary<string, object>;
			
			_selectedQuest = data["quest"] as Quest;
			_selectedMilestone = data["milestone"] as Milestone;
			// These unboxing casts need the indexes stored as int, as Configure stores them.
			_milestoneIndexToSave = (int)data["milestoneIndex"];
			_questIndexToSave = (int)data["questIndex"];
			
			CompletePreviousMilestones();
			SaveDestination();
			
			// The POIs are destroyed and the dialog hidden before the milestone event fires and
			// the scene loads.
			DestroyPOIs();
			
			this.gameObject.SetActive(false);
			QuestEvent.FireEvent(new QuestEvent(QuestEventType.MILESTONE_PRESSED, 
												_selectedQuest,
												_selectedMilestone, 
												new Dictionary<string, string>() ));
			SceneTransition.LoadLevel("Quests", false, false);
		}
	}
	
	/// <summary>
	/// Walks quests and milestones in order, unlocking each quest and marking every earlier
	/// milestone complete. It stops at the first milestone whose level id equals the selected
	/// milestone's Id.
	/// </summary>
	private void CompletePreviousMilestones()
	{
        bool foundMilestone = false;
		// Unlock all previous milestones
		int questI = 0;
		int milestoneI = 0;
		
		CampaignHistory campHist = Account.Instance.PrivateData.CampaignHistory;
		foreach (Quest q in QuestController.CurrentCampaign.Quests)
		{
			QuestHistory qh = campHist.GetQuestHistory(q);
			qh.Unlock();
			
			foreach (Milestone m in q.Milestones)
			{
				MilestoneResult mr = campHist.GetMilestoneResult(m);
				// With COMPLETE_TARGET_POI false, the match is zeroed to unplayed, any dragons
				// tied to its campaign level that the player lacks are granted, and the walk stops
				// before it is marked complete.
				if (!COMPLETE_TARGET_POI && _selectedMilestone.Id == m.Level.Id)
				{
					mr.CompletionCount = 0;
					mr.AttemptCount = 0;
					mr.StarsEarned = 0;
					mr.HighScore = 0;
					
					foundMilestone = true;
					
					string[] questDragons = DragonAcademyController.DragonConfig.GetAllQuestUnlockedDragons(QuestController.CurrentCampaign.Id, m.CampaignLevelNumber);
					foreach (string dragonId in questDragons)
					{
						if (!string.IsNullOrEmpty(dragonId) && !Account.Instance.PrivateData.HasDragon(dragonId))
							Account.Instance.PrivateData.UnlockDragon(dragonId);
					}
					
					break;
				}
				
				// Counts are incremented rather than set, so repeated admin jumps keep raising
				// them.
				mr.CompletionCount++;
				mr.LastCompletionTimestamp = System.DateTime.Now;
				mr.AttemptCount++;
				mr.StarsEarned = COMPLETED_STAR_COUNT;
				mr.HighScore = 9000000;
				
				// When completing the target, it gets a second increment on top of the one above
				// and a high score of 100000 instead of 9000000.
				if (COMPLETE_TARGET_POI && _selectedMilestone.Id == m.Level.Id)
				{
					mr.CompletionCount++;
					mr.LastCompletionTimestamp = System.DateTime.Now;
					mr.AttemptCount++;
					mr.StarsEarned = COMPLETED_STAR_COUNT;
					mr.HighScore = 100000;
					
					foundMilestone = true;	
					
					string[] questDragons = DragonAcademyController.DragonConfig.GetAllQuestUnlockedDragons(QuestController.CurrentCampaign.Id, m.CampaignLevelNumber);
					foreach (string dragonId in questDragons)
					{
						if (!string.IsNullOrEmpty(dragonId) && !Account.Instance.PrivateData.HasDragon(dragonId))
							Account.Instance.PrivateData.UnlockDragon(dragonId);
					}
                    break;
                }
				
				if (foundMilestone)
				    break;
				
				milestoneI++;
			}
			
			// Gates open only for quests passed in full. The quest holding the target is unlocked
			// but keeps its gate state, and with no match every gate opens.
			if (foundMilestone)
			    break;
			
			qh.UnlockGate(QuestGateState.ADMIN);
			
			// Move to next quest
			milestoneI = 0;
			questI++;
		}
		
		Account.SaveLocal();
	}
	
	private void SaveDestination()
	{
		// The previous and current positions are set equal and recorded as a win at
		// COMPLETED_STAR_COUNT stars.
		QuestController.LastGame = new QuestController.LastGameResults() 
		{ 
			PrevFurthestQuestIndex = 	_questIndexToSave,
			PrevFurthestMilestoneIndex = _milestoneIndexToSave,
			QuestIndex = _questIndexToSave,
			MilestoneIndex = _milestoneIndexToSave,
			PreviousStars = COMPLETED_STAR_COUNT,
			Victorious = true
		};
		
		Account.SaveLocal();	
	}
	
	public override void AnimateOut ()
	{
		OnClick();
	}
	
	public void DestroyPOIs()
	{
		foreach (GameObject go in _poiObjects)
		{
			MilestonePOI poi = go.GetComponent<MilestonePOI>();
			poi.Button.RemoveInputDelegate(OnPOIPressed);
			// Deactivating hides each POI at once, since Destroy only takes effect at the end of
			// the frame.
			go.SetActive(false);
			Destroy(go);
		}
	}
}
