using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ClientSDK.Renrevel;

/// <summary>
/// Opens the game's dialogs from their prefabs (Resources "Dialogs/[class name]") and keeps the stack of open ones,
/// with the camera that draws them and the backdrop button behind the top one that closes it when tapped.
/// </summary>
public class DialogManager : UIScript
{
	private const string PREFAB_PATH = "Dialogs/";
	private const string DIALOGS_LAYER = "Dialogs";

	/// <summary>
	/// Open dialogs, the top one last.
	/// </summary>
	private static readonly List<BaseDialog> OpenDialogs = new List<BaseDialog>();

	private static DialogManager s_instance;
	private static bool s_locked;
	private static bool s_anywhereClosesEnabled = true;
	private static bool s_maskSaved;
	private static int s_savedMask;

	private Camera _dialogCamera;
	private UIButton _anywhereClosesBtn;

	/// <summary>
	/// Created on first use and kept across scene loads. AddComponent runs Awake at once, so
	/// s_instance is set before it is returned.
	/// </summary>
	public static DialogManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject go = new GameObject("DialogManager");
				DontDestroyOnLoad(go);
				go.AddComponent<DialogManager>();
			}
			return s_instance;
		}
	}

	/// <summary>
	/// The camera that draws the Dialogs layer.
	/// </summary>
	public static Camera DialogCamera
	{
		get { return Instance._dialogCamera; }
	}

	/// <summary>
	/// Full-screen button behind the top modal dialog: its backdrop, and a tap on it closes a dialog opened with anywhereCloses.
	/// </summary>
	public static UIButton AnywhereClosesBtn
	{
		get { return Instance._anywhereClosesBtn; }
	}

	public static BaseDialog TopDialog
	{
		get
		{
			// A dialog destroyed with its scene leaves the stack here.
			if (OpenDialogs.RemoveAll(d => d == null) > 0 && !OpenDialogs.Exists(d => d.LimitsInput))
			{
				ResetUIInputLayerMask();
			}
			return OpenDialogs.Count > 0 ? OpenDialogs[OpenDialogs.Count - 1] : null;
		}
	}

	public void Awake()
	{
		s_instance = this;
		int layer = LayerMask.NameToLayer(DIALOGS_LAYER);
		gameObject.layer = layer;

		GameObject cameraObject = new GameObject("DialogCamera");
		cameraObject.transform.parent = transform;
		// The camera sits at z -1000 and draws only the Dialogs layer. It clears depth alone, so
		// dialogs overlay the scene. Depth 10 draws it after cameras of lower depth.
		cameraObject.transform.localPosition = new Vector3(0f, 0f, -1000f);
		cameraObject.layer = layer;
		_dialogCamera = cameraObject.AddComponent<Camera>();
		_dialogCamera.orthographic = true;
		_dialogCamera.clearFlags = CameraClearFlags.Depth;
		_dialogCamera.cullingMask = 1 << layer;
		_dialogCamera.depth = 10f;

		GameObject buttonObject = new GameObject("AnywhereClosesBtn");
		buttonObject.transform.parent = transform;
		buttonObject.layer = layer;
		_anywhereClosesBtn = buttonObject.AddComponent<UIButton>();
		// A 10000 by 10000 button covers any screen. It stays inactive until UpdateBackdrop needs
		// it.
		_anywhereClosesBtn.SetSize(10000f, 10000f);
		_anywhereClosesBtn.SetInputDelegate(OnAnywherePressed);
		buttonObject.SetActive(false);
	}

	#region Stack

	/// <summary>
	/// Lock holds back the dialogs this manager shows until Unlock.
	/// </summary>
	public static void Lock()
	{
		s_locked = true;
	}

	public static void Unlock()
	{
		s_locked = false;
	}

	public static void EnableAnywhereCloses()
	{
		s_anywhereClosesEnabled = true;
		Instance.UpdateBackdrop();
	}

	public static void DisableAnywhereCloses()
	{
		s_anywhereClosesEnabled = false;
		Instance.UpdateBackdrop();
	}

	/// <summary>
	/// Limits UI input to the given layers (EZ GUI's ray mask) until ResetUIInputLayerMask.
	/// </summary>
	public static void SetUIInputLayerMask(int mask)
	{
		// Only the first mask is saved, so nested calls restore the original rather than an
		// intermediate one.
		if (!s_maskSaved)
		{
			s_savedMask = UIManager.instance.rayMask;
			s_maskSaved = true;
		}
		UIManager.instance.rayMask = mask;
	}

	public static void ResetUIInputLayerMask()
	{
		if (s_maskSaved)
		{
			UIManager.instance.rayMask = s_savedMask;
			s_maskSaved = false;
		}
	}

	public static void Open(BaseDialog dialog)
	{
		// Removing first moves a reopened dialog to the top without listing it twice.
		OpenDialogs.Remove(dialog);
		OpenDialogs.Add(dialog);
		// The dialogs lie at the world's centre, at the scale of the level's camera, wherever that camera has moved.
		if (Camera.main != null)
		{
			DialogCamera.orthographicSize = Camera.main.orthographicSize;
		}
		if (dialog.LimitsInput)
		{
			SetUIInputLayerMask(1 << LayerMask.NameToLayer(DIALOGS_LAYER));
		}
		Instance.UpdateBackdrop();
	}

	public static void Close(BaseDialog dialog)
	{
		OpenDialogs.Remove(dialog);
		// The mask stays limited while any remaining dialog limits input.
		if (!OpenDialogs.Exists(d => d.LimitsInput))
		{
			ResetUIInputLayerMask();
		}
		// Uses s_instance rather than Instance, so a close never creates a manager.
		if (s_instance != null)
		{
			s_instance.UpdateBackdrop();
		}
	}

	/// <summary>
	/// The button backs the top dialog when it is modal (dimmed by its background alpha), or, clear, when a tap anywhere may close it.
	/// </summary>
	private void UpdateBackdrop()
	{
		BaseDialog top = TopDialog;
		bool show = top != null && (top.IsModal || (top.AnywhereCloses && s_anywhereClosesEnabled));
		_anywhereClosesBtn.gameObject.SetActive(show);
		if (show)
		{
			// z + 50 puts the button just behind the top dialog as seen from the dialog camera. A
			// non-modal backdrop is fully clear.
			_anywhereClosesBtn.transform.position = new Vector3(0f, 0f, top.transform.position.z + 50f);
			_anywhereClosesBtn.SetColor(new Color(0f, 0f, 0f, top.IsModal ? top.BackgroundAlpha : 0f));
		}
	}

	private void OnAnywherePressed(ref POINTER_INFO ptr)
	{
		BaseDialog top = TopDialog;
		// Enabled state and top dialog are rechecked at tap time, since either may have changed
		// since the backdrop was shown.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && s_anywhereClosesEnabled && top != null && top.AnywhereCloses)
		{
			top.AnimateOut();
		}
	}

	/// <summary>
	/// Waits while locked, opens the dialog's prefab and runs it until it closes; the last thing yielded is its result.
	/// </summary>
	private IEnumerator Show<TIn, TOut>(string dialogName, TIn input, bool anywhereCloses = false, float showForSeconds = 0f, bool isModal = true, bool limitInputToDialogs = true, float bgAlpha = -1f)
	{
		while (s_locked)
		{
			yield return null;
		}
		GameObject prefab = Resources.Load(PREFAB_PATH + dialogName, typeof(GameObject)) as GameObject;
		BaseDialog<TIn, TOut> dialog = CreateDialog<TIn, TOut>(prefab);
		IEnumerator showing = dialog.ShowModal(input, anywhereCloses, showForSeconds, isModal, limitInputToDialogs, bgAlpha);
		// Values are forwarded by hand so the caller sees each one yielded, including the final
		// result.
		while (showing.MoveNext())
		{
			yield return showing.Current;
		}
	}

	private IAsyncRoutine<TOut> ShowAsync<TIn, TOut>(string dialogName, TIn input, bool anywhereCloses = false)
	{
		// Only anywhereCloses is passed on; the routine is modal and limits input to dialogs.
		return new AsyncRoutine<TOut>(Show<TIn, TOut>(dialogName, input, anywhereCloses));
	}

	#endregion

	#region Dialogs

	public IEnumerator ShowBasicDialog(string text, string image = "", bool isModal = false, float vAlignOffset = 0f, bool anywhereCloses = true, bool showAnywhereText = true, bool limitInputToDialogs = true, bool skipAvailable = false, Action skipCallback = null, float bgAlpha = -1f, bool tallerBg = false)
	{
		GuideBasicDialogInputData data = new GuideBasicDialogInputData(text, image, vAlignOffset, anywhereCloses, showAnywhereText, skipAvailable, skipCallback, tallerBg);
		return Show<GuideBasicDialogInputData, int>("GuideBasicDialog", data, anywhereCloses, 0f, isModal, limitInputToDialogs, bgAlpha);
	}

	/// <summary>
	/// A message closed by a tap anywhere; null while another dialog is open, since alerts don't stack.
	/// </summary>
	public IEnumerator ShowAlertMessage(string title, string message)
	{
		if (BaseDialog.IsActive)
		{
			return null;
		}
		// An empty or null title leaves the message alone.
		string text = string.IsNullOrEmpty(title) ? message : title + "\n" + message;
		return ShowBasicDialog(text, string.Empty, true);
	}

	/// <summary>
	/// A short non-blocking note of an unlocked achievement that closes by itself.
	/// </summary>
	public void ShowAchievementNotification(AchievementSpec spec)
	{
		GuideBasicDialogInputData data = new GuideBasicDialogInputData("[#000000]Achievement Unlocked!\n[#FF0000]" + spec.Name, string.Empty, 0f, false, false);
		// Non-modal, input not limited, clear backdrop; it closes itself after 3 seconds.
		StartCoroutine(Show<GuideBasicDialogInputData, int>("GuideBasicDialog", data, false, 3f, false, false, 0f));
	}

	public IEnumerator ShowErrorMessage(string sceneToLoad)
	{
		return Show<ErrorInputData, bool>("ErrorDialog", new ErrorInputData(sceneToLoad));
	}

	public IEnumerator ShowExitConfirmation(GameController game)
	{
		return Show<ExitConfirmationInputData, bool>("ExitConfirmationDialog", new ExitConfirmationInputData(game));
	}

	public IEnumerator ShowHowToPlayDialog(GameController game)
	{
		return Show<HowToPlayInputData, int>("HowToPlayDialog", new HowToPlayInputData(game));
	}

	public IEnumerator ShowSettingsDialog()
	{
		return Show<SettingsDialogInputData, int>("SettingsDialog", new SettingsDialogInputData(), true);
	}

	public IEnumerator ShowQuestAdminDialog()
	{
		return Show<QuestAdminDialogData, bool>("QuestAdminDialog", new QuestAdminDialogData());
	}

	public IEnumerator ShowGiveLivesDialog()
	{
		return Show<bool, int>("GiveLivesDialog", true);
	}

	public IEnumerator ShowInvitePromptDialog()
	{
		return Show<bool, bool>("InvitePromptDialog", true);
	}

	public IEnumerator ShowUnlockDragonDialog(string dragonId)
	{
		string name = DragonAcademyController.DragonConfig.GetDragonMetadata(dragonId).DefaultName;
		UnlockDragonDialogData data = new UnlockDragonDialogData("New Dragon Unlocked!", name + " has joined you!", dragonId);
		return Show<UnlockDragonDialogData, bool>("UnlockDragonDialog", data);
	}

	/// <summary>
	/// Offers the Facebook connect reward (the "fb_connect" offer); connecting grants it.
	/// </summary>
	public IEnumerator ShowFacebookOfferDialog()
	{
		OfferConfig offer = DataCache.Find<OfferConfig>(OfferConfig.FB_CONNECT);
		// Only the first product reward of the offer is shown.
		Product reward = Product.GetProduct(Product.GetEnumByValue(Convert.ToInt32(offer.ProductRewards[0])));
		FacebookOfferDialogData data = new FacebookOfferDialogData(
			"Connect to Facebook",
			reward.Quantity,
			"Get " + reward.Quantity + " FREE " + reward.Name + "s",
			"Play with your friends",
			"Keep your progress safe",
			"Send and receive lives");
		return Show<FacebookOfferDialogData, FacebookOfferDialog.Response>("FacebookOfferDialog", data);
	}

	/// <summary>
	/// Shows the inbox and calls onClosed once it is closed.
	/// </summary>
	public IEnumerator ShowInboxDialog(InboxDialogInputData data, Action onClosed)
	{
		yield return StartAndWaitFor(Show<InboxDialogInputData, int>("InboxDialog", data));
		if (onClosed != null)
		{
			onClosed();
		}
	}

	/// <summary>
	/// Invites Facebook friends, connecting to Facebook first if needed.
	/// </summary>
	public IEnumerator ShowInviteMFS()
	{
		if (!ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK))
		{
			yield return StartCoroutine(DragonAcademyController.Instance.AuthenticateFacebook());
		}
		// Rechecked after authenticating, since the connection may still have failed or been
		// declined.
		if (ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK))
		{
			FacebookRequests.Instance.SendInviteRequest();
		}
	}

	public IAsyncRoutine<Campaign> ShowQuestCampaignDialog()
	{
		return ShowAsync<CampaignDialogInputData, Campaign>("QuestCampaignsDialog", new CampaignDialogInputData());
	}

	public IAsyncRoutine<ItemUnlockDialog.Response> ShowUnlockItem(Product product, Product bonus = null, int attempts = -1)
	{
		return ShowAsync<ItemUnlockDialogInputData, ItemUnlockDialog.Response>("ItemUnlockDialog", new ItemUnlockDialogInputData(product, bonus, attempts));
	}

	public IAsyncRoutine<OutOfMovesDialog.Response> ShowOutOfMovesDialog(LossCondition reason, GameController game, ProductId bonus)
	{
		OutOfMovesDialogData data = new OutOfMovesDialogData(reason, game.ScoreTracker.Score, 0.5f, bonus);
		return ShowAsync<OutOfMovesDialogData, OutOfMovesDialog.Response>("OutOfMovesDialog", data);
	}

	/// <summary>
	/// Out of lives; a managed caller handles the purchase itself. Null while another dialog is open.
	/// </summary>
	public IAsyncRoutine<OutOfLivesDialog.Response> ShowOutOfLivesDialog(bool managed = true)
	{
		if (BaseDialog.IsActive)
		{
			return null;
		}
		OutOfLivesDialogInputData data = new OutOfLivesDialogInputData() { Account = Account.Instance, Managed = managed };
		return ShowAsync<OutOfLivesDialogInputData, OutOfLivesDialog.Response>("OutOfLivesDialog", data);
	}

	/// <summary>
	/// Asks how to open the quest's gate and carries out the answer.
	/// </summary>
	public IEnumerator ShowUnlockLevelsDialog(GameController game, Quest quest)
	{
		if (game != null)
		{
			game.SetGamePaused(true);
		}
		IAsyncRoutine<UnlockLevelsDialog.Response> dialog = ShowAsync<UnlockLevelsInputData, UnlockLevelsDialog.Response>("UnlockLevelsDialog", new UnlockLevelsInputData(quest));
		yield return StartAndWaitFor(dialog);
		// The game resumes before the answer is acted on, including the purchase dialog.
		if (game != null)
		{
			game.SetGamePaused(false);
		}

		switch (dialog.Value)
		{
			case UnlockLevelsDialog.Response.UNLOCK:
				Product diploma = Product.GetProduct(ProductId.HONORS_DIPLOMA);
				IAsyncRoutine<ItemUnlockDialog.Response> purchase = ShowUnlockItem(diploma);
				yield return StartAndWaitFor(purchase);
				// The diploma is granted and saved only when the purchase answer is OK.
				if (purchase.Value == ItemUnlockDialog.Response.OK)
				{
					ProductPurchaser.RewardProductOnClient(diploma);
					StartCoroutine(AccountManager.Instance.Save());
				}
				break;
			case UnlockLevelsDialog.Response.ASK:
				FacebookRequests.Instance.SendDiplomaRequest();
				break;
			case UnlockLevelsDialog.Response.FREEPASS:
				QuestUtils.UnlockQuestGate(quest, QuestGateState.FB_CONNECT);
				StartCoroutine(AccountManager.Instance.Save());
				QuestEvent.FireEvent(new QuestEvent(QuestEventType.CHECK_IF_GATE_OPEN, quest, null, null));
				break;
			case UnlockLevelsDialog.Response.PLAY:
				QuestEvent.FireEvent(new QuestEvent(QuestEventType.SHOW_STARS_LEFT, quest, null, null));
				break;
		}
	}

	/// <summary>
	/// The provider's account belongs to another player: tells the player and switches to that account
	/// (LoginController reconnects with the pending provider).
	/// </summary>
	public IEnumerator ConflictHandler(INetworkProvider provider)
	{
		string message = "[#000000]This " + provider.ProviderType + " account is already used by another player. Loading that player's progress.";
		yield return StartCoroutine(ShowBasicDialog(message, string.Empty, true));
		LoginController.PendingProviderSwitch = provider.ProviderType;
		SceneTransition.LoadLevel("Login", false, false);
		// This manager survives scene loads, so the coroutine keeps waiting through the switch to
		// "Login".
		while (!LoginController.HasSwitchedCredentials)
		{
			yield return null;
		}
	}

	#endregion
}
