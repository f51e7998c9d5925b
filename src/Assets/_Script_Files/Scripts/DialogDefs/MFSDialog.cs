using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using ClientSDK.Utils;
using ClientSDK.Renrevel;

public class MFSDialogInput
{
	public string Title; // The title to diplay on the dialog
	public string[] PreselectedUids; // a list of uid to pre-select for the already pre-selected friends
	public FacebookRequestType RequestType; // The type of Facebook request (gift, invite, etc.)
}

public class MFSDialog : BaseDialog<MFSDialogInput, List<string>>
{
	private const int    MAX_ROWS       = 50;
	private const string MFS_SELECTED_KEY = "daMfsLastSelectedKey";
	private const string SEARCH_EMPTY  = "Search...";

	public UIScrollList List;
	public UITextField  InputField;

	public GameObject TallRowPrefab;
	public GameObject ShortRowPrefab;

	public SpriteText TitleText;
	public SpriteText ButtonText;
	public GameObject SearchClearButton;
	public SpriteText ThrottleMessage;

	public UIStateToggleBtn AllFriends;
	public UIStateToggleBtn GameFriends;
	public UIStateToggleBtn LastSent;
	public GameObject GameFriendsDisabled;
	public GameObject LastSentDisabled;

	private List<FriendEntry> _all;
	private List<FriendEntry> _game;
	private List<FriendEntry> _lastSelected;
	private List<FriendEntry> _pool;
	private List<string>      _selected;

	private string _search;
	private bool   _populating = false;

	public override void Configure(MFSDialogInput input)
	{
		// If our preselect uids is null, create it because get a lot of errors later on.
		if (input.PreselectedUids == null)
		{
			input.PreselectedUids = new string[0];
		}

		_pool        = new List<FriendEntry>();
		_populating  = false;
		_result      = new List<string>();
		_selected    = input.PreselectedUids.ToList();
		_lastSelected = new List<FriendEntry>();

		// Get the app friends in random order and the non-app friends.
		_game = this.Shuffle(ChaosSocial.Instance.GetFriendsFromProvider(ProviderType.FACEBOOK));
		List<FriendEntry> nonapp = ChaosSocial.Instance.GetNonAppFriendsFromProvider(ProviderType.FACEBOOK);
		
		// Filter down our lists to avoid needing to worry about already sent ones here.
		_game = _game.Where(x => FacebookRequests.Instance.CanSend(input.RequestType, x.Uid)).ToList();
		nonapp = nonapp.Where(x => FacebookRequests.Instance.CanSend(input.RequestType, x.Uid)).ToList();

		_all = Shuffle(_game.Concat(nonapp).ToList());

		// Remove any duplicates that might have snuck in somehow.
		List<string> unique = new List<string>();
		// Walk backwards so RemoveAt does not shift entries still to be visited. Of two entries
		// with the same uid, the one later in _all is kept.
		for (int i = _all.Count - 1; i >= 0; i--)
		{
			if (unique.Contains(_all[i].Uid))
			{
				_all.RemoveAt(i);
				continue;
			}

			unique.Add(_all[i].Uid);
		}

		// Remove any pre-selected ones that are no longer available
		_selected = _selected.Where(x => unique.Contains(x)).ToList();

		// Remove non-app friends from game list since they've already been filtered
		string[] nonAppUids = nonapp.Select(x => x.Uid).ToArray();
		// Rebuilt from _all so the game list follows _all's shuffled order and holds no
		// duplicates. Any uid also among non-app friends is dropped.
		_game = _all.Where(x => !nonAppUids.Contains(x.Uid)).ToList();

		// Move everyone in the pre-selected list to the front of the list
		foreach (string uid in input.PreselectedUids)
		{
			FriendEntry entry = _all.FirstOrDefault(x => x.Uid == uid);
			if (entry != null)
			{
				_all.Remove(entry);
				_all.Insert(0, entry);
			}
		}

		// Build our list based on last sent
		if (LocalStorage.Instance.HasKey(MFS_SELECTED_KEY))
		{
			string[] uids = LocalStorage.Instance.LoadObject<string[]>(MFS_SELECTED_KEY);
			if (uids != null)
			{
				foreach (string uid in uids)
				{
					// Saved uids no longer in _all are skipped.
					FriendEntry entry = _all.FirstOrDefault(x => x.Uid == uid);
					if (entry != null)
					{
						_lastSelected.Add(entry);
					}
				}
			}
		}

		if (_lastSelected.Count == 0)
		{
			LastSent.controlIsEnabled = false;
			LastSentDisabled.SetActive(true);
		}

		this.TitleText.Text = input.Title;
		ButtonText.Text = _selected.Count > 0 ? "Send" : "Select All And Send";

		// Setup the toggle buttons to allow us to switch lists.
		AllFriends.SetToggleState("Selected");
		GameFriends.SetToggleState("Unselected");
		LastSent.SetToggleState("Unselected");
		AllFriends.SetInputDelegate(OnAllPressed);
		
		if (input.RequestType != FacebookRequestType.INVITE)
		{
			GameFriends.SetInputDelegate(OnGamePressed);
			LastSent.SetInputDelegate(OnLastPressed);
			LastSentDisabled.SetActive(false);
			GameFriendsDisabled.SetActive(false);
		}
		else
		{
			GameFriends.controlIsEnabled = false;
			LastSent.controlIsEnabled = false;
			LastSentDisabled.SetActive(true);
			GameFriendsDisabled.SetActive(true);
		}

		// The active tab's toggle is locked so tapping it again cannot unselect it. The tap
		// handlers swap which one is locked.
		AllFriends.EnableToggleState(false);
		this.SearchClearButton.SetActive(false);

		// Setup our search box to be filtered and the focus handler to clear the placeholder text
		InputField.SetValueChangedDelegate(OnSearch);
		InputField.AddFocusDelegate(OnFocus);
		InputField.AddCommitDelegate(OnCommit);
		this.StartCoroutine(this.PopulateList(_all));

		// Show the retry message if there are no friends
		ThrottleMessage.gameObject.SetActive(_all.Count == 0);
	}

	/// <summary>
	/// Fisher-Yates shuffler to randomly order our list.
	/// </summary>
	protected List<FriendEntry> Shuffle(List<FriendEntry> list)
	{
		// The list is shuffled in place and the same instance is returned.
		if (list == null)
		{
			return list;
		}

		System.Random rng = new System.Random();
		int n             = list.Count;
		while (n > 1)
		{
			n--;
			// r ranges over 0..n inclusive, so an element may stay in place. This is what makes
			// every order equally likely.
			int r             = rng.Next(n + 1);
			FriendEntry value = list[r];
			list[r] = list[n];
			list[n] = value;
		}

		return list;
	}

	/// <summary>
	/// Populates our list based on the passed in list of friends.
	/// Should only allow for 50 at a time.
	/// </summary>
	protected IEnumerator PopulateList(List<FriendEntry> friends)
	{
		// Need to block multiple populates to prevent doubling which happens
		while (_populating)
		{
			yield return null;
		}
		_populating = true;

		List.ClearList(true);

		TimeSlicer slicer = new TimeSlicer(0.05f); // Process the spammy loop on multiple frames

		// Search
		string searchLower = (_search != null) ? _search.ToLower() : string.Empty;

		// Smaller counts.
		int limit = Mathf.Min(friends.Count, MFSDialog.MAX_ROWS);
		int loaded = 0;

		for (int i = 0; i < friends.Count; i++)
		{
			// Check if we pass our search filter.
			string nLower = friends[i].Name.ToLower();
			if (!String.IsNullOrEmpty(_search) && !nLower.Contains(searchLower))
			{
				continue;
			}

			// Create row.
			IUIListObject obj = List.CreateItem(TallRowPrefab);
			MFSRow row = obj.gameObject.GetComponent<MFSRow>();
			PackedSprite sprite = row.RowBg.GetComponent<PackedSprite>();
			if (sprite != null)
			{
				// Stripes follow the shown-row count, not the source index, so they keep
				// alternating after filtering.
				row.RowBg.SetActive((loaded % 2) == 0);
			}
			else
			{
				row.RowBg.SetActive(false);
			}

			// Load row.
			row.Load(
				new MFSEntry()
				{
					FriendData = friends[i],
					Selected   = _selected.Contains(friends[i].Uid),
					Callback   = OnRowPressed
				}
			);

			++loaded;

			if (loaded >= limit) // Limit downloads from Facebook
			{
				break;
			}

			// Yield if we've used up too much time on this current frame,
			// goal is to only _use the rest_ of the time on this frame, not the
			// whole frame itself.
			if (slicer.CheckAndReset())
			{
				yield return null;
			}
		}

		// Handle pool and scroll factor.
		_pool = friends;
		// Example: 50 rows give a factor of 250, and no rows give 100.
		List.scrollWheelFactor = (loaded > 0 ? (loaded / 0.2f) : 100.0f);
		SearchClearButton.SetActive(!String.IsNullOrEmpty(_search));

		// Allow for population again.
		_populating = false;
	}

	protected void OnFocus(UITextField field)
	{
		// Only clear out if we need to.
		if (this.InputField.spriteText.Text == MFSDialog.SEARCH_EMPTY)
		{
			this.InputField.Text = string.Empty;
		}
	}

	protected void OnCommit(IKeyFocusable field)
	{
		// Only clean out if needed.
		if (!string.IsNullOrEmpty(this.InputField.spriteText.Text))
		{
			return;
		}

		// Put in the placeholder text.
		this.InputField.Text = MFSDialog.SEARCH_EMPTY;
	}

	protected void OnSearchIcon()
	{
		// Put our input into focus
		UIManager.instance.FocusObject = this.InputField;
	}

	protected void OnSearch(IUIObject field)
	{
		// Delay the search until 0.4 seconds have passed since the last letter was typed
		this.CancelInvoke("DelayedSearch");
		// Invoke finds the method by name, so renaming DelayedSearch silently stops searching.
		this.Invoke("DelayedSearch", 0.4f);
	}

	protected void DelayedSearch()
	{
		// Populate our new filtered list.
		string text = this.InputField.Text;
		this._search = text == MFSDialog.SEARCH_EMPTY ? string.Empty : text;
		this.StartCoroutine(this.PopulateList(this._pool));
	}

	protected void OnSearchClear()
	{
		// Clear out the search text and update the list
		this._search = string.Empty;
		this.InputField.Text = MFSDialog.SEARCH_EMPTY;
		this.StartCoroutine(this.PopulateList(this._pool));
	}

	protected void OnAllPressed(ref POINTER_INFO ptr)
	{
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
		{
			return;
		}

		AllFriends.SetToggleState("Selected");
		GameFriends.SetToggleState("Unselected");
		LastSent.SetToggleState("Unselected");
		AllFriends.EnableToggleState(false);
		GameFriends.EnableToggleState(true);
		LastSent.EnableToggleState(true);
		StartCoroutine(PopulateList(_all));
	}

	protected void OnGamePressed(ref POINTER_INFO ptr)
	{
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
		{
			return;
		}

		AllFriends.SetToggleState("Unselected");
		GameFriends.SetToggleState("Selected");
		LastSent.SetToggleState("Unselected");
		AllFriends.EnableToggleState(true);
		GameFriends.EnableToggleState(false);
		LastSent.EnableToggleState(true);
		StartCoroutine(PopulateList(_game));
	}

	protected void OnLastPressed(ref POINTER_INFO ptr)
	{
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
		{
			return;
		}

		AllFriends.SetToggleState("Unselected");
		GameFriends.SetToggleState("Unselected");
		LastSent.SetToggleState("Selected");
		AllFriends.EnableToggleState(true);
		GameFriends.EnableToggleState(true);
		LastSent.EnableToggleState(false);
		StartCoroutine(PopulateList(_lastSelected));
	}

	protected void OnRowPressed(string uid, bool selected) {
		if (selected && !_selected.Contains(uid)) {
			_selected.Add(uid);
		} else if (!selected && _selected.Contains(uid)) {
			_selected.Remove(uid);
		}

		ButtonText.Text = _selected.Count > 0 ? "Send" : "Select All And Send";
	}

	// this is a public method called from editor to link up UIEvents.
	public void OnSend()
	{
		// Fallback to all if not specified.
		if (_selected.Count > 0)
		{
			// _result shares the same list instance as _selected.
			_result = _selected;
		}
		else
		{
			// Take everyone in the current list, or everyone if it is empty.
			if (_pool.Count > 0)
			{
				_result = _pool.Select(x => x.Uid).ToList();
			}
			else
			{
				_result = _all.Select(x => x.Uid).ToList();
			}
		}

		// Store result in case the user needs to refilter them later.
		if (_selected.Count > 0) {
			// Only an explicit selection is saved, so a select-all send leaves the stored
			// last-sent list unchanged.
			LocalStorage.Instance.StoreObject(MFS_SELECTED_KEY, _selected.ToArray());
		}

		// Close out.
		this.AnimateOut();
	}

	// this is a public method called from editor to link up UIEvents.
	public void OnClose()
	{
		// An empty result means the dialog closed without sending.
		_result = new List<string>(); // empty.

		// Close out.
		this.AnimateOut();
	}
}
