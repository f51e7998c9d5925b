/*
 * Builds and runs the inbox dialog, a scrolling list that merges server inbox messages with
 * pending Facebook requests. Configure resets state and starts the LoadList coroutine. LoadList
 * fills the list in time slices, discards requests that no longer apply and sets the empty-inbox
 * and invite or connect controls. Once _listLoaded is set, Update polls the checkboxes every half
 * second to drive the select-all toggle and the confirm button. Confirm processes and deletes each
 * checked message, saves the account and closes the dialog.
 */
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InboxDialog : BaseDialog<InboxDialogInputData, int>
{
	/// <summary>
	/// Suffix of the local-storage key that holds, per campaign, the sender ids already credited
	/// for a diploma; the campaign id and "_" are prepended.
	/// </summary>
	public const string DIPLOMA_CONTRIBUTORS_KEY = "diplomaContributorsFBRequestsLog";

	public UIScrollList List;

	public GameObject InboxRow;

	public UIButton CloseButton;

	public GameObject ConfirmButton;

	public GameObject LoadingEgg;

	/// <summary>
	/// Gates both confirm handling and the periodic checkbox poll, so neither touches a list that
	/// LoadList is still filling.
	/// </summary>
	private bool _listLoaded;

	public UIButton SelectAllButton;

	public UIStateToggleBtn SelectAllToggle;

	public GameObject SelectAllText;

	public GameObject EmptyInboxText;

	public UIButton AskButton;

	public SpriteText AskPrompt;

	public GameObject EmptyRule;

	private GameObject _fbOfferMessage;

	/// <summary>
	/// Limits the checkbox poll in Update to one pass per 0.5 seconds.
	/// </summary>
	private TimeSlicer _updateSlicer;

	/// <summary>
	/// Adds the raw counts of pending requests and inbox messages, before LoadList drops any stale
	/// requests, so it can be higher than the number of rows shown.
	/// </summary>
	public static int GetMessageCount()
	{
		int count = FacebookRequests.Instance.PendingRequests.Length;
		return count + ServerMessage.GetInboxMessages().Length;
	}

	public override void Configure(InboxDialogInputData data)
	{
		// Recreated on each Configure so the poll timer starts fresh; Update skips polling while
		// it is null.
		_updateSlicer = new TimeSlicer(0.5f);
		_listLoaded = false;
		EmptyInboxText.SetActive(false);
		ConfirmButton.SetActive(false);
		CloseButton.AddInputDelegate(OnClosePressed);
		ConfirmButton.GetComponent<UIButton>().AddInputDelegate(OnConfirmPressed);
		SelectAllToggle.gameObject.SetActive(false);
		SelectAllText.SetActive(false);
		StartCoroutine(LoadList());
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		CloseButton.RemoveInputDelegate(OnClosePressed);
		ConfirmButton.GetComponent<UIButton>().RemoveInputDelegate(OnConfirmPressed);
	}

	/// <summary>
	/// Server messages come first and requests after; each row's index is the count of rows already
	/// added. When the 0.05-second slicer runs out, the coroutine yields a frame so a long inbox
	/// does not stall rendering.
	/// </summary>
	private IEnumerator LoadList()
	{
		List.ClearList(doDestroy: true);
		TimeSlicer slicer = new TimeSlicer(0.05f);
		FacebookRequest[] requests = FacebookRequests.Instance.PendingRequests;
		List<IMessage> showing = new List<IMessage>();
		ServerMessage[] msgs = ServerMessage.GetInboxMessages();
		int i = 0;
		while (i < msgs.Length)
		{
			IUIListObject obj = List.CreateItem(InboxRow);
			InboxRow row = ((IUIObject)obj).gameObject.GetComponent<InboxRow>();
			PackedSprite sprite = row.RowBg.GetComponent<PackedSprite>();
			if (sprite != null)
			{
				row.RowBg.SetActive(true);
				// Every server message row with a sprite background gets the same fixed tint.
				sprite.SetColor(new Color(0.6745098f, 0.92156863f, 0.35686275f));
			}
			else
			{
				row.RowBg.SetActive(false);
			}
			row.SetRowIndex(showing.Count);
			row.SetIsFacebookConnected(false);
			row.Load(msgs[i]);
			showing.Add(msgs[i]);
			if (slicer.CheckAndReset())
			{
				yield return null;
			}
			i++;
		}
		// Request rows are only created after all message rows, so their indexes continue from the
		// message count.
		for (int j = 0; j < requests.Length; j++)
		{
			// These request types are deleted as soon as they are seen and never get a row.
			if (requests[j].Type == FacebookRequestType.GIFTBOX || requests[j].Type == FacebookRequestType.INVITE)
			{
				FacebookRequests.Instance.DeleteRequest(requests[j]);
				continue;
			}
			if (requests[j].Type == FacebookRequestType.DIPLOMAS_REWARD)
			{
				Campaign campaign = QuestUtils.GetCampaign(requests[j].CampaignId);
				Quest lastUnlockedQuest = QuestUtils.GetLastUnlockedQuest(campaign);
				Milestone lastActiveMilestone = QuestUtils.GetLastActiveMilestone(lastUnlockedQuest);
				// A diploma request stays only when the campaign's last unlocked quest has an end
				// milestone, its last active milestone is the final one, and this sender has not
				// been recorded for the campaign; otherwise it is deleted.
				if (!lastActiveMilestone.IsLastMilestone || !lastUnlockedQuest.HasQuestEndMilestone || HasAlreadySentDiploma(requests[j].CampaignId, requests[j].SenderId))
				{
					FacebookRequests.Instance.DeleteRequest(requests[j]);
					continue;
				}
			}
			IUIListObject requestObj = List.CreateItem(InboxRow);
			InboxRow requestRow = ((IUIObject)requestObj).gameObject.GetComponent<InboxRow>();
			PackedSprite requestSprite = requestRow.RowBg.GetComponent<PackedSprite>();
			if (requestSprite != null)
			{
				requestRow.RowBg.SetActive(true);
				// Only diploma and lives rewards get the tint; other request rows keep the
				// sprite's own color.
				if (requests[j].Type == FacebookRequestType.DIPLOMAS_REWARD || requests[j].Type == FacebookRequestType.LIVES_REWARD)
				{
					requestSprite.SetColor(new Color(0.6745098f, 0.92156863f, 0.35686275f));
				}
			}
			else
			{
				requestRow.RowBg.SetActive(false);
			}
			requestRow.SetRowIndex(showing.Count);
			requestRow.SetIsFacebookConnected(true);
			requestRow.Load(requests[j]);
			showing.Add(requests[j]);
			if (slicer.CheckAndReset())
			{
				yield return null;
			}
		}

		// Adds one trailing row with null data, which InboxRow shows as an invite button; it is
		// not added to showing, and the select and confirm loops skip it because its Data is null.
		if (showing.Count > 0)
		{
			IUIListObject inviteObj = List.CreateItem(InboxRow);
			InboxRow invite = ((IUIObject)inviteObj).gameObject.GetComponent<InboxRow>();
			invite.SetRowIndex(showing.Count);
			invite.Load(null);
		}

		// Scroll speed grows with row count: 3 rows give 3 / 0.2 = 15, and an empty list falls
		// back to 100.
		List.scrollWheelFactor = ((showing.Count <= 0) ? 100f : ((float)showing.Count / 0.2f));
		// Select-all starts unchecked and bound to the select handler; the poll in
		// UpdateSelectButtons rebinds it afterwards.
		SelectAllButton.SetInputDelegate(OnSelectAllPressed);
		SelectAllToggle.SetToggleState("Unchecked");
		SelectAllToggle.EnableToggleState(status: false);
		_listLoaded = true;
		// The empty-inbox text, ask prompt, ask button and rule appear only with zero rows; the
		// select-all toggle and its label only with at least one.
		EmptyInboxText.SetActive(showing.Count == 0);
		AskPrompt.gameObject.SetActive(showing.Count == 0);
		AskButton.gameObject.SetActive(showing.Count == 0);
		EmptyRule.SetActive(showing.Count == 0);
		SelectAllToggle.gameObject.SetActive(showing.Count > 0);
		SelectAllText.SetActive(showing.Count > 0);
		// A connected user gets the invite wording with the button and prompt moved to fixed
		// positions; otherwise the button reads Connect and the prompt is hidden.
		if (ChaosSocial.Instance.IsConnected(ProviderType.Facebook))
		{
			AskButton.spriteText.Text = "Invite";
			AskPrompt.Text = "Invite Your Friends!";
			AskButton.gameObject.transform.localPosition = new Vector3(0f, -85f, AskButton.gameObject.transform.localPosition.z);
			AskPrompt.gameObject.transform.localPosition = new Vector3(0f, -182f, AskPrompt.gameObject.transform.localPosition.z);
		}
		else
		{
			AskButton.spriteText.Text = "Connect";
			AskPrompt.gameObject.SetActive(false);
			// The offer prefab is created at most once per dialog, and only for an empty inbox
			// when the user is not in the Facebook network; its button runs the same OnAsk flow.
			if (showing.Count == 0 && !ChaosSocial.Instance.IsInNetworks(ProviderType.Facebook) && _fbOfferMessage == null)
			{
				GameObject original = (GameObject)Resources.Load("Prefabs/Offers/FacebookOfferMessage", typeof(GameObject));
				_fbOfferMessage = (GameObject)UnityEngine.Object.Instantiate(original);
				_fbOfferMessage.transform.parent = base.gameObject.transform;
				_fbOfferMessage.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
				_fbOfferMessage.transform.localPosition = new Vector3(-419f, -235f, -1f);
				_fbOfferMessage.GetComponent<FacebookOfferMessage>().Init();
				_fbOfferMessage.GetComponent<FacebookOfferMessage>().MessageButton.SetInputDelegate(OnOfferPressed);
			}
		}
		yield return null;
	}

	/// <summary>
	/// Reads the contributor array stored under "&lt;campaignId&gt;_" plus the key constant and
	/// returns true if senderId is in it; a missing key or a null load both give false.
	/// </summary>
	private bool HasAlreadySentDiploma(string campaignId, string senderId)
	{
		string[] contributors = new string[0];
		if (LocalStorage.Instance.HasKey(campaignId + "_" + DIPLOMA_CONTRIBUTORS_KEY))
		{
			contributors = LocalStorage.Instance.LoadObject<string[]>(campaignId + "_" + DIPLOMA_CONTRIBUTORS_KEY);
			if (contributors == null)
			{
				contributors = new string[0];
			}
			foreach (string contributor in contributors)
			{
				if (contributor == senderId)
				{
					return true;
				}
			}
		}
		return false;
	}

	private void OnClosePressed(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			AnimateOut();
		}
	}

	private void OnOfferPressed(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			OnAsk();
		}
	}

	private void OnAsk()
	{
		StartCoroutine(OnAskCo());
	}

	/// <summary>
	/// The offer message is hidden first. When offline, the button only reads Not Online. A
	/// connected user goes straight to the invite request; otherwise the button is hidden behind
	/// the loading indicator while authentication runs, and the invite is sent only if the user is
	/// connected afterwards.
	/// </summary>
	private IEnumerator OnAskCo()
	{
		if (_fbOfferMessage != null)
		{
			_fbOfferMessage.gameObject.SetActive(false);
		}
		if (DragonAcademyController.InternetAvailability == DragonAcademyController.NetworkStatus.OFFLINE)
		{
			AskButton.spriteText.Text = "Not Online";
			yield break;
		}
		if (ChaosSocial.Instance.IsConnected(ProviderType.Facebook))
		{
			AskButton.spriteText.Text = "Invite";
		}
		else
		{
			AskButton.spriteText.Text = "Connect";
		}
		if (ChaosSocial.Instance.IsConnected(ProviderType.Facebook))
		{
			FacebookRequests.Instance.SendInviteRequest(null);
			yield break;
		}
		AskButton.gameObject.SetActive(false);
		LoadingEgg.SetActive(true);
		yield return StartCoroutine(DragonAcademyController.Instance.AuthenticateFacebook());
		LoadingEgg.SetActive(false);
		if (ChaosSocial.Instance.IsConnected(ProviderType.Facebook))
		{
			FacebookRequests.Instance.SendInviteRequest(null);
		}
		AskButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// Checks every row that has data, skipping the null-data invite row, then rebinds the button
	/// so the next tap unselects.
	/// </summary>
	private void OnSelectAllPressed(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			int count = List.Count;
			for (int i = 0; i < count; i++)
			{
				IUIListObject item = List.GetItem(i);
				if (((IUIObject)item).gameObject.GetComponent<InboxRow>().Data != null)
				{
					GameObject checkbox = ((IUIObject)item).gameObject.GetComponent<InboxRow>().Checkbox;
					checkbox.GetComponent<UIStateToggleBtn>().SetToggleState("Checked");
				}
			}
			SelectAllToggle.SetToggleState("Checked");
			SelectAllButton.SetInputDelegate(OnUnselectAllPressed);
		}
	}

	private void OnUnselectAllPressed(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			int count = List.Count;
			for (int i = 0; i < count; i++)
			{
				IUIListObject item = List.GetItem(i);
				if (((IUIObject)item).gameObject.GetComponent<InboxRow>().Data != null)
				{
					GameObject checkbox = ((IUIObject)item).gameObject.GetComponent<InboxRow>().Checkbox;
					checkbox.GetComponent<UIStateToggleBtn>().SetToggleState("Unchecked");
				}
			}
			SelectAllToggle.SetToggleState("Unchecked");
			SelectAllButton.SetInputDelegate(OnSelectAllPressed);
		}
	}

	/// <summary>
	/// Removing the delegate first means a second tap cannot process the same messages twice. A
	/// checked message is deleted only when its Process call returns true, so a failed one stays in
	/// the inbox. The account is then saved in a coroutine and the dialog closes.
	/// </summary>
	private void OnConfirmPressed(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && _listLoaded)
		{
			ConfirmButton.GetComponent<UIButton>().RemoveInputDelegate(OnConfirmPressed);
			for (int i = 0; i < List.Count; i++)
			{
				IUIListObject item = List.GetItem(i);
				InboxRow row = ((IUIObject)item).gameObject.GetComponent<InboxRow>();
				if (row.Data != null)
				{
					GameObject checkbox = row.Checkbox;
					string stateName = checkbox.GetComponent<UIStateToggleBtn>().StateName;
					if (stateName == "Checked" && row.Data.Process())
					{
						row.Data.Delete();
					}
				}
			}
			StartCoroutine(AccountManager.Instance.Save());
			AnimateOut();
		}
	}

	public override void AnimateOut()
	{
		OnClick();
	}

	/// <summary>
	/// Polls only after the list is loaded and at most every 0.5 seconds, using _updateSlicer.
	/// </summary>
	public void Update()
	{
		if (_listLoaded && _updateSlicer != null && _updateSlicer.CheckAndReset())
		{
			UpdateSelectButtons();
		}
	}

	/// <summary>
	/// Counts checked rows with data, unchecked rows and null-data rows. The select-all state is
	/// re-evaluated on every pass through the loop, so the one set on the last pass stands: with 3
	/// message rows plus the invite row, all 3 checked, checkedCount 3 equals 4 - 1 and select-all
	/// ends checked. Confirm shows only while at least one row is checked.
	/// </summary>
	private void UpdateSelectButtons()
	{
		int count = List.Count;
		int checkedCount = 0;
		int uncheckedCount = 0;
		int emptyCount = 0;
		for (int i = 0; i < count; i++)
		{
			IUIListObject item = List.GetItem(i);
			InboxRow row = ((IUIObject)item).gameObject.GetComponent<InboxRow>();
			if (row.Data == null)
			{
				emptyCount++;
			}
			GameObject checkbox = row.Checkbox;
			string stateName = checkbox.GetComponent<UIStateToggleBtn>().StateName;
			if (stateName == "Checked" && row.Data != null)
			{
				checkedCount++;
			}
			else if (stateName == "Unchecked")
			{
				uncheckedCount++;
			}
			if (checkedCount == List.Count - emptyCount)
			{
				SelectAllToggle.SetToggleState("Checked");
				SelectAllButton.SetInputDelegate(OnUnselectAllPressed);
				continue;
			}
			SelectAllToggle.SetToggleState("Unchecked");
			SelectAllButton.SetInputDelegate(OnSelectAllPressed);
		}
		ConfirmButton.SetActive(checkedCount > 0);
	}
}
