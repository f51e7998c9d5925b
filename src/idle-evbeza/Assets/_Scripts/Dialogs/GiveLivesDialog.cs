/*
 * Shows a list of social friends who can be sent a lives reward, lets the player tick or untick
 * them, and sends the request for the ticked ones. CanShow gates the dialog through a shared
 * 24-hour timestamp and a random roll. Configure hides the confirm and select-all controls and
 * starts the LoadList coroutine, which builds pre-checked rows across frames and then sets
 * _listLoaded. Until that flag is set, confirm taps are ignored and Update does no polling;
 * afterwards Update re-syncs the select-all toggle and confirm button twice a second. On confirm,
 * the number of ticked friends becomes the dialog result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GiveLivesDialog : BaseDialog<bool, int> {
	public UIScrollList List;
	public GameObject RowPrefab;
	public UIButton CloseButton;
	public GameObject ConfirmButton;
	public UIButton SelectAllButton;
	public UIStateToggleBtn SelectAllToggle;
	public GameObject SelectAllText;

	private bool _listLoaded;

	private TimeSlicer _updateSlicer;

	/// <summary>
	/// Shared by every instance and written by both CanShow and Configure, so opening the dialog
	/// also restarts the 24-hour wait.
	/// </summary>
	static DateTime s_lastSeen = DateTime.MinValue;
	public static bool CanShow() {
		if((DateTime.Now - s_lastSeen).TotalHours < 24) {
			return false;
		}
		// The timestamp is stamped before the random roll, so a failed roll still blocks another
		// check for 24 hours.
		s_lastSeen = DateTime.Now;

		// Random.Range with int bounds excludes its upper bound, giving 0 to 98; with Frequency 30
		// any roll of 31 or more rejects, so a higher Frequency means the dialog is offered more
		// often.
		if(StaticData.GameSettings.GiveLivesFeature.Frequency < UnityEngine.Random.Range(0, 99)) {
			return false;
		}

		// Stays empty when the friend list is null, so the method then returns false.
		Account[] friends = new Account[0];
		if(ChaosSocial.Instance.Friends != null) {
			friends = ChaosSocial.Instance.Friends.Where(x => x.FriendData.ContainsKey("facebook")).ToArray();
			friends = friends.Where(x => FacebookRequests.Instance.CanSend(FacebookRequestType.LIVES_REWARD, x.FriendData["facebook"].Uid)).ToArray();
		}

		return friends.Length > 0;
	}

	public override void Configure(bool checkAll) {
		s_lastSeen = DateTime.Now;
		// Drives the half-second polling in Update.
		_updateSlicer = new TimeSlicer(0.5f);
		_listLoaded = false;
		ConfirmButton.SetActive(false);
		CloseButton.AddInputDelegate(OnClosePressed);
		ConfirmButton.GetComponent<UIButton>().AddInputDelegate(OnConfirmPressed);
		SelectAllToggle.gameObject.SetActive(false);
		SelectAllText.SetActive(false);

		
		StartCoroutine(LoadList());

	}

	public override void OnDestroy() {
		base.OnDestroy();
		CloseButton.RemoveInputDelegate(OnClosePressed);
		ConfirmButton.GetComponent<UIButton>().RemoveInputDelegate(OnConfirmPressed);
	}

	IEnumerator LoadList() {
		List.ClearList(true);
		// When this 0.05 second slicer fires, the loop yields, so building many rows is spread
		// over frames instead of stalling one.
		TimeSlicer slicer = new TimeSlicer(0.05f);

		Account[] friends = ChaosSocial.Instance.Friends.Where(x => x.FriendData.ContainsKey("facebook")).ToArray();
		Account[] allowed = friends.Where(x => FacebookRequests.Instance.CanSend(FacebookRequestType.LIVES_REWARD, x.FriendData["facebook"].Uid)).ToArray();
		
		var selected = allowed.Select(x => x.FriendData["facebook"]).ToList();
		// Entries without a Uid or Name are dropped before dedup and trimming.
		selected.RemoveAll(x => String.IsNullOrEmpty(x.Uid) || String.IsNullOrEmpty(x.Name));

		List<string> uids = new List<string>();
		// Walking backwards lets RemoveAt run without shifting unvisited indices; of entries
		// sharing a Uid, the last one in the list is kept.
		for(int i = selected.Count - 1; i >= 0; i--) {
			if(uids.Contains(selected[i].Uid)) {
				selected.RemoveAt(i);
				continue;
			}
			uids.Add(selected[i].Uid);
		}

		int max = StaticData.GameSettings.GiveLivesFeature.MaxFriends;
		// Random entries are dropped until Count equals MaxFriends, e.g. 12 entries with
		// MaxFriends 10 removes two; a zero or negative difference removes nothing.
		int toRemove = selected.Count - max;
		while(toRemove > 0) {
			selected.RemoveAt(UnityEngine.Random.Range(0, selected.Count - 1));
			toRemove--;
		}

		for(int a = 0; a < selected.Count; a++) {
			IUIListObject item = List.CreateItem(RowPrefab);
			GiveLifeRow row = item.gameObject.GetComponent<GiveLifeRow>();
			// Every row starts checked, matching the select-all state set after the loop.
			row.Checkbox.GetComponent<UIStateToggleBtn>().SetToggleState("Checked");

			PackedSprite ps = row.RowBg.GetComponent<PackedSprite>();
			if(ps != null) {
				row.RowBg.SetActive(true);
				ps.SetColor(new Color(0xAC/255f, 0xEB/255f, 0x5B/255f));
			}
			else {
				row.RowBg.SetActive(false);
			}

			row.Load(selected[a]);
			if(slicer.CheckAndReset()) {
				yield return null;
			}
		}
		// Scroll speed scales with row count, e.g. 10 rows give 50; an empty list uses 100.
		List.scrollWheelFactor = selected.Count > 0 ? selected.Count / 0.2f : 100;

		SelectAllButton.SetInputDelegate(OnUnselectAllPressed); // everything is pre-selected
		SelectAllToggle.SetToggleState("Checked");
		SelectAllToggle.EnableToggleState(false);

		// Confirm handling and Update polling begin only once every row exists.
		_listLoaded = true;
		SelectAllToggle.gameObject.SetActive(true);
		SelectAllText.SetActive(true);
	}

	private void OnClosePressed(ref POINTER_INFO ptr) {
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			AnimateOut();
		}
	}

	/// <summary>
	/// Rows with null Data are skipped; after the rest are ticked, the button is rebound so the
	/// next tap unticks everything.
	/// </summary>
	private void OnSelectAllPressed(ref POINTER_INFO ptr) {
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			int count = List.Count;
			for(int i = 0; i < count; i++) {
				if(List.GetItem(i).gameObject.GetComponent<GiveLifeRow>().Data == null) {
					continue;
				}
				GameObject checkBox = List.GetItem(i).gameObject.GetComponent<GiveLifeRow>().Checkbox;
				checkBox.GetComponent<UIStateToggleBtn>().SetToggleState("Checked");
			}
            SelectAllToggle.SetToggleState("Checked");
			SelectAllButton.SetInputDelegate(OnUnselectAllPressed);
		}
	}
	private void OnUnselectAllPressed(ref POINTER_INFO ptr) {
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			int count = List.Count;
			for(int i = 0; i < count; i++) {
				if(List.GetItem(i).gameObject.GetComponent<GiveLifeRow>().Data == null) {
					continue;
				}
				GameObject checkBox = List.GetItem(i).gameObject.GetComponent<GiveLifeRow>().Checkbox;
				checkBox.GetComponent<UIStateToggleBtn>().SetToggleState("Unchecked");
			}
            SelectAllToggle.SetToggleState("Unchecked");
			SelectAllButton.SetInputDelegate(OnSelectAllPressed);
		}
	}
	private void OnConfirmPressed(ref POINTER_INFO ptr) {
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && _listLoaded) {
			// Unhooked first so a repeated tap cannot send the request twice.
			ConfirmButton.GetComponent<UIButton>().RemoveInputDelegate(OnConfirmPressed);
			List<string> uids = new List<string>();

			for(int i = 0; i < List.Count; i++) {
				IUIListObject wrapContent = List.GetItem(i);
				GiveLifeRow row = wrapContent.gameObject.GetComponent<GiveLifeRow>();
				if(row.Data == null) {
					continue;
				}
				GameObject checkBox = row.Checkbox;
				string stateName = checkBox.GetComponent<UIStateToggleBtn>().StateName;
				if(stateName == "Checked") {
					uids.Add(row.Data.Uid);
				}

			}
			// With nothing ticked, no request is sent and _result is left as is, but the dialog
			// still closes.
			if(uids.Count > 0) {
				FacebookRequests.Instance.SendMoreLivesReward(uids.ToArray());	
				_result = uids.Count;
			}
			
			AnimateOut();
		}
	}


	public override void AnimateOut() {
		OnClick();
	}

	public void Update() {
		if(_listLoaded && _updateSlicer != null && _updateSlicer.CheckAndReset()) {
			UpdateSelectButtons();
		}
	}

	/// <summary>
	/// Counts checked rows across the whole list, rows without Data included. The toggle is
	/// rewritten on each pass, so the last pass decides: it shows Checked only when every row is
	/// Checked, and the button is rebound to the matching handler.
	/// </summary>
	void UpdateSelectButtons() {
		int count = List.Count;
		int checkedCount = 0;
		int uncheckedCount = 0;
		for(int a = 0; a < count; a++) {
			IUIListObject wrapContent = List.GetItem(a);
			GameObject checkBox = wrapContent.gameObject.GetComponent<GiveLifeRow>().Checkbox;
			string curState = checkBox.GetComponent<UIStateToggleBtn>().StateName;
			if(curState == "Checked") {
				checkedCount++;
			}
			else if(curState == "Unchecked") {
				uncheckedCount++;
			}
			if(checkedCount == List.Count) {
				SelectAllToggle.SetToggleState("Checked");
				SelectAllButton.SetInputDelegate(OnUnselectAllPressed);
			}
			else {
				SelectAllToggle.SetToggleState("Unchecked");
				SelectAllButton.SetInputDelegate(OnSelectAllPressed);
			}
		}
		// Confirm is visible only while at least one row is ticked; an empty list hides it.
		ConfirmButton.SetActive(checkedCount > 0);
	}
}
