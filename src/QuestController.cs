/*
 * Drives the quest map HUD: the lives counter, the inbox icon, the leaderboard side panel and the
 * campaign book button, and runs the dialog flows they start. Unity calls Awake, Start, OnEnable
 * and OnDisable; OnEnable subscribes to quest, message and orientation events and OnDisable
 * removes those same handlers. A milestone press goes from HandleQuestEvent to HandleQuestEventCo,
 * which runs the level info dialog loop, handling play, dragon select and booster purchase until
 * the player cancels or a game starts. A book press runs HandleCampaignPressed, which can unlock,
 * buy and download a campaign before switching to it. UpdateLives polls the account's lives once a
 * second in an endless loop, and OnOrientationChanged places the leaderboard and the left HUD.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using ClientSDK.Renrevel;

public class QuestController : UIScript {
	public const string QUEST_DATA_DIR = "Data/Quests";
	public const string LEVEL_DATA_DIR = "Data/Levels";

	public static System.Action InboxClosed = () => { };

	/// <summary>
	/// When true, closing the inbox grants three "halloween" diplomas and saves the account; it is
	/// false here, so that branch of HandleInboxClosed does not run.
	/// </summary>
	private static bool TESTING_DIPLOMAS_GRANTED = false;

	/// <summary>
	/// Left HUD x offset used only when the leaderboard has items and the screen is LandscapeLeft;
	/// otherwise the left HUD sits at x 0.
	/// </summary>
	private static float EXPANDED_LEFT_HUD_X = 375f;
	private static float LEADERBOARD_SHOW_X = 145f;
	/// <summary>
	/// Far off-screen x that parks the leaderboard module when it has nothing to show, so the
	/// module still exists.
	/// </summary>
	private static float LEADERBOARD_HIDE_X = -1000f;

	public static int WOBBLIN_INTRO_QUEST_INDEX = 2;
	public static int GOOHOLD_INTRO_QUEST_INDEX = 2;
	/// <summary>
	/// Level number in the "main" campaign whose completion unlocks the campaign book. Awake sets
	/// it to 0 when the unlockEpisodeSelect admin flag is set, and because it is static, that value
	/// stays for every later instance.
	/// </summary>
	public static int CAMPAIGNS_UNLOCK_LEVEL = 25;

	/// <summary>
	/// Result of the most recent game, together with the furthest quest and milestone reached
	/// before it; LastGame holds it and is null until something assigns it.
	/// </summary>
	public class LastGameResults {
		public int QuestIndex;
		public int MilestoneIndex;
		public int PrevFurthestQuestIndex;
		public int PrevFurthestMilestoneIndex;
		public int PreviousStars;
		public int CurrentStars;
		public bool Victorious;

		/// <summary>
		/// A win counts as new only when the played milestone and quest are the previous furthest
		/// ones. For example, with a previous furthest of quest 3, milestone 5, winning quest 3,
		/// milestone 5 gives true, and replaying milestone 4 gives false.
		/// </summary>
		public bool IsNewVictory() {
			return Victorious
				 && MilestoneIndex == PrevFurthestMilestoneIndex
				 && QuestIndex == PrevFurthestQuestIndex;
		}
	}

	public static LastGameResults LastGame = null;

	/// <summary>
	/// Reads and writes QuestUtils.CurrentCampaign, so the current campaign is stored there rather
	/// than in this class.
	/// </summary>
	public static Campaign CurrentCampaign {
		get { return QuestUtils.CurrentCampaign; }
		set { QuestUtils.CurrentCampaign = value; }
	}

	public GameObject LevelInfoDialogPrefab;
	public GameObject DragonSelectDialogPrefab;
	public GameObject OutOfLivesDialogPrefab;
	public GameObject InboxDialogPrefab;
	public GameObject DownloadCampaignPrefab;

	public GameObject LeaderboardAnchor;
	public GameObject LeftParentAnchor;
	public GameObject InviteFriendAnchor;
	public GameObject SendAllAnchor;

	public UIButton LivesButton;
	public SpriteText LivesText;
	public SpriteText LivesCountdownText;
	public GameObject LivesCountdownBg;
	/// <summary>
	/// Lives button scale captured in Start; the pulse tween in UpdateLives scales back to it.
	/// </summary>
	private Vector3 _originalLivesScale;
	/// <summary>
	/// Last lives count shown; UpdateLives pulses the button whenever the account value differs
	/// from it.
	/// </summary>
	private int _currentUICount;

	public UIButton InboxButton;
	public SpriteText InboxCount;
	public GameObject InboxCountContainer;
	public UIButton EmptyInbox;
	public GameObject EmptyInboxPlus;

	public UIStateToggleBtn CampaignButton;
	public GameObject CampaignCountIcon;
	public SpriteText CampaignCountText;
	public GameObject CampaignLockIcon;
	public GameObject CampaignBookGlow;
	public GameObject CampaignKey;

	/// <summary>
	/// Set by LOCK_EPISODES and cleared by UNLOCK_EPISODES; while it is true, OnCampaignPressed
	/// ignores taps.
	/// </summary>
	private bool _episodeButtonLocked;
	/// <summary>
	/// Created at most once by CreateLeaderboard; it stays null unless the player is connected to
	/// Facebook or the fake-friends admin flag is set.
	/// </summary>
	private GameObject _leaderboardModule;
	/// <summary>
	/// Created only when the leaderboard had items to show when CreateLeaderboard ran;
	/// OnOrientationChanged needs it to show the leaderboard at all.
	/// </summary>
	private GameObject _leaderboardTray;

	private Vector3 _origEpisodePos;
	private Vector3 _origBottomLeftPos;
	private Vector3 _origTopLeftPos;

	/// <summary>
	/// Assigned in Awake, so it refers to the most recently awakened controller.
	/// </summary>
	public static QuestController Instance;

	/// <summary>
	/// On resume, it refetches Facebook requests and server messages; results reach
	/// OnMessagesReceived through the events subscribed in OnEnable.
	/// </summary>
	public void OnApplicationPause(bool paused) {
		if (!paused) {
			FacebookRequests.Instance.FetchRequests();
			ServerMessage.FetchMessages();
		}
	}

	public void Awake() {
		// No leaderboard exists yet at this point, so this call only sets the left HUD to x 0 and
		// hides nothing.
		OnOrientationChanged(OrientationMonitor.Current);
		Instance = this;

		if (AdminFlags.IsSet("unlockEpisodeSelect")) {
			CAMPAIGNS_UNLOCK_LEVEL = 0;
		} 
	}

	public static void SetCampaign(Campaign campaign) {
		CurrentCampaign = campaign;
	}

	public void Start() {
		// Captured before UpdateLives starts, because the first pulse would otherwise tween toward
		// an unset zero scale.
		_originalLivesScale = LivesButton.gameObject.transform.localScale;
		LivesButton.SetInputDelegate(OnLivesButtonPressed);

		// Seeding with the current lives means the first poll finds no change and the button does
		// not pulse on entry.
		_currentUICount = Account.Instance.PrivateData.Lives;
		StartCoroutine(UpdateLives());

		bool isConnectedToFacebook = ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK);
		if (isConnectedToFacebook || AdminFlags.IsSet("adminFlagFakeFacebookFriends")) {
			CreateLeaderboard();
		}
		
		// Runs again so a leaderboard created just above is shown or hidden to match the current
		// orientation.
		OnOrientationChanged(OrientationMonitor.Current);
	}

	/// <summary>
	/// The early return keeps one module even though both Start and OnEnable can request it.
	/// </summary>
	private void CreateLeaderboard() {
		if (_leaderboardModule != null) {
			return;
		}
		
		GameObject prefab = Resources.Load("Prefabs/LeaderboardModule", typeof(GameObject)) as GameObject;
		_leaderboardModule = Instantiate(prefab) as GameObject;
		_leaderboardModule.name = "Leaderboard";
		_leaderboardModule.transform.parent = LeaderboardAnchor.transform;
		_leaderboardModule.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
		_leaderboardModule.transform.localPosition = new Vector3(LEADERBOARD_SHOW_X, -145, -10f);

		LeaderboardModule leaderboard = _leaderboardModule.GetComponent<LeaderboardModule>();
		leaderboard.SetFriendAnchor(InviteFriendAnchor);
		leaderboard.SetSendAllAnchor(SendAllAnchor);
		leaderboard.Init("Leaderboard", null, 50);

		// With items, a tray is added and the left HUD shifts right by EXPANDED_LEFT_HUD_X (375).
		// Without items, the invite and send-all buttons are hidden and the HUD stays at 0.
		float leftParentLocalX = 0;
		if (leaderboard.HasItemsToShow()) {	
			GameObject trayPrefab = Resources.Load("Prefabs/Quests/GlobalLeaderboardTray", typeof(GameObject)) as GameObject;
			_leaderboardTray = Instantiate(trayPrefab) as GameObject;
			_leaderboardTray.name = "LeaderboardTray";
			_leaderboardTray.transform.parent = LeaderboardAnchor.transform;
			_leaderboardTray.transform.localScale = new Vector3(1f, 2000f, 1f);
			_leaderboardTray.transform.localPosition = new Vector3(57f, 0, -1f);

			leftParentLocalX = EXPANDED_LEFT_HUD_X;
		} else {
			LeftParentAnchor.transform.localPosition = new Vector3(0f, 0f, 0f);
			leaderboard.InviteButton.SetActive(false);
			leaderboard.SendAllLives.SetActive(false);
		}

		LeftParentAnchor.transform.localPosition = new Vector3(leftParentLocalX, 0, 0f);
		// Parks the module at LEADERBOARD_HIDE_X (-1000) when empty instead of destroying it, so
		// later calls still hit the early return.
		_leaderboardModule.transform.localPosition = new Vector3(leaderboard.HasItemsToShow() ? LEADERBOARD_SHOW_X : LEADERBOARD_HIDE_X, _leaderboardModule.transform.localPosition.y, _leaderboardModule.transform.localPosition.z);
	}

	public void OnEnable() {
		QuestEvent.OnQuestEvent += HandleQuestEvent;
		FacebookRequests.Instance.OnMessagesReceived += OnMessagesReceived;
		ServerMessage.OnMessagesReceived += OnMessagesReceived;
		// Called once right away so the inbox state matches the current count without waiting for
		// an event.
		OnMessagesReceived();
		OrientationMonitor.OrientationChanged += OnOrientationChanged;

		// Inbox icon
		int messageCount = InboxDialog.GetMessageCount();
		InboxCount.Text = messageCount.ToString();
		InboxButton.SetInputDelegate(OnInboxPressed);
		InboxButton.gameObject.SetActive(messageCount > 0);
		EmptyInbox.gameObject.SetActive(messageCount == 0);
		EmptyInboxPlus.SetActive(!ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK));
		EmptyInbox.SetInputDelegate(OnInboxPressed);

		// Fetches are started after subscribing, so messages delivered through the events reach
		// OnMessagesReceived.
		FacebookRequests.Instance.FetchRequests();
		ServerMessage.FetchMessages();
		
		GlobalAudio.PlayMusic("Music_Adventure_v1");

		// Both branches hook the same tap handler and play the reveal; the non-main branch also
		// forces the button active.
		if (CurrentCampaign.Id == "main") {
			CampaignButton.SetInputDelegate(OnCampaignPressed);
			RevealEpisodeBook();
		} else {
			CampaignButton.gameObject.SetActive(true);
			CampaignButton.SetInputDelegate(OnCampaignPressed);
			RevealEpisodeBook();
		}
		
		bool isConnectedToFacebook = ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK);
		if (isConnectedToFacebook || AdminFlags.IsSet("adminFlagFakeFacebookFriends")) {
			if (_leaderboardModule == null) {
				CreateLeaderboard();
			}
		}

		// Repositions again, because a leaderboard may have just been created above.
		OnOrientationChanged(OrientationMonitor.Current);
	}

	/// <summary>
	/// Shrinks the button to zero scale, then springs it back to its original size over 0.35s after
	/// a 0.2s delay, and starts the bob and badge update.
	/// </summary>
	private void RevealEpisodeBook() {
		Vector3 origScale = CampaignButton.gameObject.transform.localScale;
		CampaignButton.gameObject.transform.localScale = new Vector3(0f, 0f, 1f);

		StartCoroutine(iTween.ScaleTo(CampaignButton.gameObject, iTween.Hash(
			"scale", new Vector3(origScale.x, origScale.y, 1f),
			"time", 0.35f,
			"delay", 0.2f,
			"easetype", iTween.EaseType.spring
		)));

		BounceEpisodeBook();
	}

	private void BounceEpisodeBook() {
		// Ping-pong loop that bobs the book up and down by 7 units at speed 4 for as long as the
		// tween runs.
		StartCoroutine(iTween.MoveBy(CampaignButton.gameObject, iTween.Hash(
			"y", 7,
			"speed", 4,
			"loopType", "pingPong",
			"easetype", iTween.EaseType.easeInOutSine
		)));

		// Counts campaigns that are locked or have no last attempted milestone. For example, three
		// campaigns where one is locked and one is unlocked but never played give a badge of 2; a
		// count of 0 hides the badge.
		int badgeCount = 0;
		List<Campaign> campaigns = DataCache.Find<Campaign>().ToList<Campaign>();
		for (int i = 0; i < campaigns.Count; ++i) {
			Campaign campaign = campaigns[i];
			CampaignHistory campaignHistory = QuestUtils.GetCampaignHistory(campaign);
			if (!campaignHistory.IsUnlocked || QuestUtils.GetLastAttemptedMilestone(campaign) == null) {
				++badgeCount;
			}
		}
		
		if (badgeCount == 0) {
			CampaignCountIcon.SetActive(false);
		} else {
			CampaignCountText.Text = badgeCount.ToString();
			CampaignCountIcon.SetActive(true);
		}
	}

	/// <summary>
	/// Removes the same four handlers OnEnable added, so a disabled controller does not react to
	/// these events.
	/// </summary>
	public void OnDisable() {
		QuestEvent.OnQuestEvent -= HandleQuestEvent;
		FacebookRequests.Instance.OnMessagesReceived -= OnMessagesReceived;
		ServerMessage.OnMessagesReceived -= OnMessagesReceived;
		OrientationMonitor.OrientationChanged -= OnOrientationChanged;
	}

	/// <summary>
	/// The messages argument is ignored and the count comes from InboxDialog. The null default lets
	/// OnEnable call it directly, and the sound plays on every call with a nonzero count, including
	/// that first one.
	/// </summary>
	private void OnMessagesReceived(IMessage[] messages = null) {
		int messageCount = InboxDialog.GetMessageCount();
		if (messageCount > 0) {
			GlobalAudio.Play("New_Message");
			InboxButton.gameObject.SetActive(true);
			EmptyInbox.gameObject.SetActive(false);
			InboxCount.Text = messageCount.ToString();
		} else {
			InboxButton.gameObject.SetActive(false);
			EmptyInbox.gameObject.SetActive(true);
			EmptyInboxPlus.SetActive(!ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK));
		}
	}

	public void HandleQuestEvent(QuestEvent e) {
		if (e.Type == QuestEventType.MILESTONE_PRESSED) {
			// Milestone presses without a milestone or level are ignored.
			if (e.Milestone != null && e.Milestone.Level != null) {				
				StartCoroutine(HandleQuestEventCo(e));
			}
		} else if (e.Type == QuestEventType.GLOW_EPISODES) {
			CampaignBookGlow.SetActive(true);
		} else if (e.Type == QuestEventType.UNGLOW_EPISODES) {
			CampaignBookGlow.SetActive(false);
		} else if (e.Type == QuestEventType.LOCK_EPISODES) {
			CampaignButton.EnableToggleState(false);
			CampaignCountIcon.SetActive(false);
			_episodeButtonLocked = true;
		} else if (e.Type == QuestEventType.UNLOCK_EPISODES) {
			CampaignButton.EnableToggleState(true);
			// Unlocking shows the badge whatever its count, even when BounceEpisodeBook hid it for
			// a count of 0.
			CampaignCountIcon.SetActive(true);
			_episodeButtonLocked = false;
		} else if (e.Type == QuestEventType.SHOW_KEY_ON_BOOK) {
			// The key starts at 0.7 scale and offset by (300, 300) from its resting spot. After a
			// 1s delay it tweens back to its original scale and position over 3s and spins to -720
			// degrees on z over 2s.
			Vector3 originalCampaignKeyScale = CampaignKey.transform.localScale;
			CampaignKey.transform.localScale = new Vector3(0.7f, 0.7f, 1f);

			Vector3 originalCampaignKeyPos = CampaignKey.transform.localPosition;
			CampaignKey.transform.localPosition += new Vector3(300f, 300f, 0f);
						
			CampaignKey.SetActive(true);


			StartCoroutine(iTween.ScaleTo(CampaignKey, iTween.Hash(
				"scale", originalCampaignKeyScale,
				"delay", 1,
				"time", 3,
				"easetype", iTween.EaseType.easeOutSine
			)));
					
			StartCoroutine(iTween.MoveTo(CampaignKey, iTween.Hash(
				"position", originalCampaignKeyPos,
				"islocal", true,
				"delay", 1,
				"time", 3,
				"easetype", iTween.EaseType.easeOutSine
					
			)));
			
			StartCoroutine(iTween.RotateTo(CampaignKey, iTween.Hash(
				"z", -720,				
				"delay", 1,
				"time", 2f,
					"easetype", iTween.EaseType.easeOutSine
			)));
			
		} else if (e.Type == QuestEventType.HIDE_KEY_ON_BOOK) {
			CampaignKey.SetActive(false);
			// Hiding the key also hides the lock icon that SHOW_EPISODES_LOCK turned on.
			CampaignLockIcon.SetActive(false);
		} else if (e.Type == QuestEventType.SHOW_EPISODES_LOCK) {
			CampaignLockIcon.SetActive(true);
			CampaignCountIcon.SetActive(false);
		}
	}

	private IEnumerator HandleQuestEventCo(QuestEvent e) {
		//We don't want the book to be clicked while we're transitioning to level select
		QuestEvent.OnQuestEvent -= HandleQuestEvent;
		yield return StartCoroutine(ShowLevelInfoDialog(e.Milestone));
		QuestEvent.OnQuestEvent += HandleQuestEvent;
	}

	private IEnumerator ShowLevelInfoDialog(Milestone milestone) {
		LevelConfig level = milestone.Level;

		// If another dialog is already open, it yields one frame and ends without showing the
		// level info dialog.
		if (UIScript.CurrentDialog != null) {
			yield return null;
		}
		else {
			DialogManager.Unlock();

			Analytics.ActiveMilestone = milestone;

			CampaignHistory campaignHistory = Account.Instance.PrivateData.CampaignHistory;
			MilestoneResult playerHistory = campaignHistory.GetMilestoneResult(milestone);

			// The same data object is reused on every pass of the loop, so booster choices carry
			// over when the dialog is shown again.
			LevelInfoInputData data = new LevelInfoInputData(level, playerHistory);

			// CANCEL ends the loop. PLAY ends it either by showing the out-of-lives dialog when
			// lives are 0 or by starting the game. DRAGON and BUY_BOOSTER reopen the level info
			// dialog afterwards.
			while (true) {
				AdManager.EnableBannerAd();
				var dialog = ShowModalDialog<LevelInfoInputData, LevelInfoOutputData>(LevelInfoDialogPrefab, data);
				yield return StartAndWaitFor(dialog);
				AdManager.DisableBannerAd();

				// Remember booster selections that are set in Info Dialog
				data.StartBoosters = dialog.Value.StartBoosters;

				LevelInfoOutputData dialogData = dialog.Value;
				if (dialogData.Response == LevelInfoDialog.Response.CANCEL) {
					break;
				}
				else if (dialogData.Response == LevelInfoDialog.Response.PLAY) {
					if (Account.Instance.PrivateData.Lives == 0) {
						// Dismiss dialog after button animates back out. Otherwise it looks like accidental tap.
						yield return new WaitForSeconds(0.2f);

						IAsyncRoutine<OutOfLivesDialog.Response> outOfLivesDialog = DialogManager.Instance.ShowOutOfLivesDialog(false);
						if (outOfLivesDialog != null) {
							yield return StartCoroutine(outOfLivesDialog);
						}
						break;
					}
					else {
						BoardGuideConfig boardGuide = DataCache.Find<BoardGuideConfig>(level.Id);
						// A board guide that exists but is disabled is treated as having none.
						if (boardGuide != null && !boardGuide.Enabled) {
							boardGuide = null;
						}

						PlayerConfig playerConfig = new PlayerConfig(Account.Instance.PrivateData.CurrentDragon, dialogData.StartBoosters);

						GameController.StartQuestMilestoneGame(DragonAcademyController.ScoreConfig, playerConfig, boardGuide, milestone);
						break;
					}
				}
				else if (dialogData.Response == LevelInfoDialog.Response.DRAGON) {
					// Repeats until SELECT or CANCEL; PURCHASE runs the purchase flow and then
					// shows dragon select again.
					while (true) {
						var dragonSelectDialog = ShowModalDialog<string, DragonSelectOutputData>(DragonSelectDialogPrefab, Account.Instance.PrivateData.CurrentFaction);
						yield return StartAndWaitFor(dragonSelectDialog);
						DragonSelectOutputData dragonSelectDialogOutput = dragonSelectDialog.Value;

						if (dragonSelectDialogOutput.Response == DragonSelectDialog.Response.SELECT) {
							break;
						}
						else if (dragonSelectDialogOutput.Response == DragonSelectDialog.Response.CANCEL) {
							break;
						}
						else if (dragonSelectDialogOutput.Response == DragonSelectDialog.Response.PURCHASE) {
							yield return StartAndWaitFor(PurchaseDragon(dragonSelectDialogOutput.SelectedDragonId));
						}
					}
				}
				else if (dialogData.Response == LevelInfoDialog.Response.BUY_BOOSTER) {
					// Boosters missing from the map fall back to ProductId.NONE; if no product
					// comes back, nothing is shown and the info dialog reopens.
					ProductId productId = ProductId.NONE;
					if (Utils.BoosterToProductMap.ContainsKey(dialogData.BuyBooster)) {
						productId = Utils.BoosterToProductMap[dialogData.BuyBooster];
					}

					Product product = Product.GetProduct(productId);
					if (product != null) {
						// Dismiss dialog after button animates back out. Otherwise it looks like accidental tap.
						yield return new WaitForSeconds(0.2f);
			
						// Prompt user to buy
						var iapDialog = DialogManager.Instance.ShowUnlockItem(product, null);
						yield return StartAndWaitFor(iapDialog);
						
						if (iapDialog.Value == ItemUnlockDialog.Response.OK) {
							ProductPurchaser.RewardProductOnClient(product);
							yield return StartCoroutine(AccountManager.Instance.Save());
							// The bought booster is added only if it is not already selected, so
							// it is never duplicated. For example, [A] after buying B becomes [A,
							// B], and buying A leaves [A].
							HashSet<BoosterType> boosters = new HashSet<BoosterType>(data.StartBoosters);
							if (!boosters.Contains(dialogData.BuyBooster)) {
								List<BoosterType> starters = new List<BoosterType>(data.StartBoosters);
								starters.Add(dialogData.BuyBooster);
								data.StartBoosters = starters.ToArray();
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Maps a dragon id to its product; any id other than white, red or blue ends at once without a
	/// dialog. On OK, the dragon is unlocked on the account and the account is saved before
	/// returning.
	/// </summary>
	private IEnumerator PurchaseDragon(string dragonId) {
		ProductId pid = ProductId.NONE;
		switch (dragonId) {
		case "white":
			pid = ProductId.FROSTY;
			break;
		case "red":
			pid = ProductId.POKEY;
			break;
		case "blue":
			pid = ProductId.THUNDERLINA;
			break;
		}

		if (pid == ProductId.NONE) {
			yield break;
		}

		var buyDragonDialog = DialogManager.Instance.ShowUnlockItem(Product.GetProduct(pid), null);
		yield return StartAndWaitFor(buyDragonDialog);

		ItemUnlockDialog.Response buyResult = buyDragonDialog.Value;
		if (buyResult == ItemUnlockDialog.Response.OK) {
			Account.Instance.PrivateData.UnlockDragon(dragonId);
			yield return StartCoroutine(AccountManager.Instance.Save());
		}
	}
	
	private IEnumerator ShowOutOfLivesDialog() {
		Analytics.TrackView("out_of_lives");

		yield return StartAndWaitFor(ShowModalDialog<Account, bool>(OutOfLivesDialogPrefab, Account.Instance));
		
		QuestEvent.OnQuestEvent += HandleQuestEvent;
	}

	/// <summary>
	/// Only taps open the inbox; HandleInboxClosed runs when it closes.
	/// </summary>
	private void OnInboxPressed(ref POINTER_INFO ptr) {
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			InboxDialogInputData data = new InboxDialogInputData();
			StartCoroutine(DialogManager.Instance.ShowInboxDialog(data, HandleInboxClosed));
		}
	}
	
	/// <summary>
	/// Refreshes the count text, then raises the static InboxClosed, whose default empty delegate
	/// makes a null check unnecessary.
	/// </summary>
	private void HandleInboxClosed() {
		InboxCount.Text = InboxDialog.GetMessageCount().ToString();
		if (TESTING_DIPLOMAS_GRANTED) {
			Account.Instance.PrivateData.AddDiploma("halloween");
			Account.Instance.PrivateData.AddDiploma("halloween");
			Account.Instance.PrivateData.AddDiploma("halloween");
			StartCoroutine(AccountManager.Instance.Save());
		}
		
		InboxClosed();
	}
	
	private void OnCampaignPressed(ref POINTER_INFO ptr) {

		// Any open dialog is animated out before the book flow starts.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && !_episodeButtonLocked) {
			if (UIScript.CurrentDialog != null) {
				UIScript.CurrentDialog.AnimateOut();
			}
		
			StartCoroutine("HandleCampaignPressed");
		}
	}

	private IEnumerator HandleCampaignPressed() {

		// The book stays locked only while the current campaign is "main", level
		// CAMPAIGNS_UNLOCK_LEVEL of main is not completed and the admin flag is unset; otherwise
		// the campaign dialog opens, and a null result means nothing was chosen.
		MilestoneResult bookMilestoneResult = QuestUtils.GetMilestoneResultByCampaignLevelNumber("main", QuestController.CAMPAIGNS_UNLOCK_LEVEL);
		if (CurrentCampaign.Id == "main" && !bookMilestoneResult.IsCompleted && !AdminFlags.IsSet("unlockEpisodeSelect")) {
			Analytics.TrackMapGuideView("locked_book_clicked");

			string message =  "[#000000]Find a key on your path to unlock chapters in this book... the [#FF0000]BOOK OF CHAPTERS[#000000]!";
			IEnumerator alertMsg = DialogManager.Instance.ShowAlertMessage(string.Empty, message);
			if (alertMsg != null) {
				yield return StartCoroutine(alertMsg);
			}
		} else {
			Analytics.TrackClick("open_campaign_book");

			IAsyncRoutine<Campaign> dialog = DialogManager.Instance.ShowQuestCampaignDialog();
			yield return StartCoroutine(dialog);

			if (dialog.Value != null) {
				// Each pass unlocks the campaign if needed, either free or through purchase, then
				// switches to it or downloads its assets first. A failed download offers a retry,
				// and true repeats the pass including the 0.2s wait.
				while (true) {
					// dismiss dialog after button animates back out. Otherwise it looks like accidental tap.
					yield return new WaitForSeconds(0.2f);

					Campaign campaign = dialog.Value;
					CampaignHistory campaignHistory = QuestUtils.GetCampaignHistory(campaign);
					if (!campaignHistory.IsUnlocked) {
						if (campaign.IsPurchaseRequired) {
							Product product = Product.GetProduct(Product.GetEnumByValue(dialog.Value.PurchaseId));
							IAsyncRoutine<ItemUnlockDialog.Response> iapPrompt = DialogManager.Instance.ShowUnlockItem(product, null);
							yield return StartCoroutine(iapPrompt);
							if (iapPrompt.Value == ItemUnlockDialog.Response.OK) {
								Account.Instance.PrivateData.PurchaseLog.AddPurchase(DragonAcademyController.AppStore, product.ProductId);
								campaignHistory.Unlock();

								yield return new WaitForSeconds(0.2f);
							} else {
								// Declining the purchase leaves the campaign locked and exits
								// here, skipping the toggle reset at the end.
								yield break;
							}
						} else {
							campaignHistory.Unlock();
						}
						// The save is started without waiting, so the asset check below runs while
						// it is in progress.
						StartCoroutine(AccountManager.Instance.Save());
					}

					if (!CampaignAssets.Instance.HasMinimumRequired(dialog.Value.Id)) {
						BaseDialog<MapDownloadDialogData, bool> downloadDialog = CreateCampaignDownloadDialog();
						// The progress dialog is started without waiting, the download itself is
						// awaited, and the dialog animates out whether the download succeeds or
						// fails.
						StartCoroutine(downloadDialog.ShowModal(new MapDownloadDialogData(true)));

						AsyncRoutine<bool> campaignDownloadSuccess = new AsyncRoutine<bool>(CampaignAssets.Instance.DownloadCampaign(dialog.Value));
						yield return StartCoroutine(campaignDownloadSuccess);

						downloadDialog.AnimateOut();
						if (campaignDownloadSuccess.Value) {
							SceneTransition.SwitchCampaign(dialog.Value);
							break;
						} else {
							yield return new WaitForSeconds(0.2f);
							BaseDialog<MapDownloadDialogData, bool> failureDialog = CreateCampaignDownloadDialog();
							AsyncRoutine<bool> decision = new AsyncRoutine<bool>(failureDialog.ShowModal(new MapDownloadDialogData(false)));
							yield return StartCoroutine(decision);

							if (!decision.Value) {
								yield break;
							}
						}
					} else {
						SceneTransition.SwitchCampaign(dialog.Value);
						break;
					}
				}
			}			
		}

		// Reached after the locked-book alert, after an empty campaign choice or after a switch;
		// the yield break exits above do not reach it.
		CampaignButton.SetToggleState("Closed");
	}

	private void OnLivesButtonPressed(ref POINTER_INFO ptr) {
		// Taps are ignored while any BaseDialog is active.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && !BaseDialog.IsActive) {
			IAsyncRoutine<OutOfLivesDialog.Response> outOfLivesDialog = DialogManager.Instance.ShowOutOfLivesDialog(false);
			if (outOfLivesDialog != null) {
				StartCoroutine(outOfLivesDialog);
			}
		}
	}

	/// <summary>
	/// Polls every second, reusing one WaitForSeconds, and skips a tick when the account or its
	/// private data is null.
	/// </summary>
	private IEnumerator UpdateLives() {
		WaitForSeconds wait = new WaitForSeconds(1f);
		while (true) {
			if (Account.Instance != null && Account.Instance.PrivateData != null) {
				int livesCount = Account.Instance.PrivateData.Lives;
				LivesText.Text = livesCount.ToString();
				if (livesCount != _currentUICount) {
					_currentUICount = livesCount;

					// On any change in lives, the button snaps to 0.2 scale and tweens elastically
					// back to its original scale over 0.65s.
					LivesButton.gameObject.transform.localScale = new Vector3(0.2f, 0.2f, 1f);
					StartCoroutine(
						iTween.ScaleTo(LivesButton.gameObject, iTween.Hash(
							"name", "PulseLivesButton",
							"scale", _originalLivesScale,
							"delay", 0f,
							"time", 0.65f,
							"easetype", iTween.EaseType.easeOutElastic
						))
					);
				}

				LivesCountdownBg.SetActive(true);
				LivesCountdownText.gameObject.SetActive(true);
				
				// At MAX_LIVES the countdown reads "Full"; below it, the account's recharge-time
				// string is shown.
				if (livesCount == PrivatePlayerState.MAX_LIVES) {
					LivesCountdownText.Text = "Full";
				}
				else {
					LivesCountdownText.Text = Account.Instance.PrivateData.LifeRechargeTimeRemainingString;
				}
				
				InboxCountContainer.SetActive(InboxDialog.GetMessageCount() > 0);
			}
			yield return wait;
		}
	}
	
	/// <summary>
	/// The leaderboard and tray appear only in LandscapeLeft, with items to show, an existing tray
	/// and either a Facebook connection or the fake-friends flag; any other orientation,
	/// LandscapeRight included, hides both. Send-all lives needs more than 2 list entries, and
	/// invite needs at least one non-app friend.
	/// </summary>
	private void OnOrientationChanged(ScreenOrientation orientation) {
		bool isConnectedToFacebook = ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK);
		bool isLandscape = orientation == ScreenOrientation.LandscapeLeft;
		bool itemsToShow = false;
		if(_leaderboardModule != null){
			LeaderboardModule leaderboard = _leaderboardModule.GetComponent<LeaderboardModule>();
			itemsToShow = leaderboard.HasItemsToShow();
		}

		LeftParentAnchor.transform.localPosition = new Vector3((isLandscape && itemsToShow) ? EXPANDED_LEFT_HUD_X : 0, 0, 0);					
		if (isLandscape && itemsToShow && _leaderboardTray != null
			&& (isConnectedToFacebook || AdminFlags.IsSet("adminFlagFakeFacebookFriends"))) {
			_leaderboardTray.SetActive(true);
			_leaderboardModule.SetActive(true);

			LeaderboardModule leaderboard = _leaderboardModule.GetComponent<LeaderboardModule>();
			List<FriendEntry> nonAppFriends = ChaosSocial.Instance.GetNonAppFriendsFromProvider(ProviderType.FACEBOOK);
			bool showInviteButton = nonAppFriends.Count > 0;
			leaderboard.InviteButton.SetActive(showInviteButton);
			leaderboard.SendAllLives.SetActive(leaderboard.List.Count > 2);
		} else {
			if (_leaderboardModule != null) {
				LeaderboardModule leaderboard = _leaderboardModule.GetComponent<LeaderboardModule>();
				leaderboard.InviteButton.SetActive(false);
				leaderboard.SendAllLives.SetActive(false);
				_leaderboardModule.SetActive(false);
			}
			
			if (_leaderboardTray != null) {
				_leaderboardTray.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Each call makes a new dialog at the world origin and registers it as UIScript.CurrentDialog,
	/// so ShowLevelInfoDialog sees a dialog open while it exists.
	/// </summary>
	private BaseDialog<MapDownloadDialogData, bool> CreateCampaignDownloadDialog() {
		GameObject go = Instantiate(DownloadCampaignPrefab) as GameObject;
		go.transform.position = new Vector3(0f, 0f, 0f);
		BaseDialog<MapDownloadDialogData, bool> dialog = go.GetComponent<BaseDialog<MapDownloadDialogData, bool>>();
		UIScript.CurrentDialog = dialog;
		return dialog;
	}
}
