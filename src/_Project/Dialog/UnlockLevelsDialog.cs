/*
 * Shows the unlock dialog for a campaign quest and hands back one Response when the player
 * chooses. Configure reads the quest's history and the newest unlocked quest. It then sets the
 * title, star texts, icons and the Facebook ask section to fit three things: whether this is the
 * newest quest, whether stars are still owed, and whether the device is online and linked to
 * Facebook. Each tap handler sets _result and calls AnimateOut, which goes straight to OnClick.
 * HandleAskNow runs as a coroutine so Facebook login can finish before a result is picked.
 * OnDestroy removes the ask, unlock and play delegates before the base cleanup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ClientSDK.Utils;
using ClientSDK.Renrevel;

/// <summary>
/// Dialog for unlocking more quests in the campaign.
/// </summary>
public class UnlockLevelsDialog : BaseDialog<UnlockLevelsInputData,UnlockLevelsDialog.Response>
{
    /// <summary>
    /// Outcome stored in _result. Each value is set by exactly one path below: CLOSE by the close
    /// tap, ASK and FREEPASS by HandleAskNow, UNLOCK by the unlock tap, and PLAY by the play tap.
    /// </summary>
    public enum Response
    {
        UNLOCK,
        ASK,
        PLAY,
        FREEPASS,
        CLOSE
    }

    /// <summary>
    /// Requirement minus stars earned. It is zero or negative once the requirement is met, and
    /// OnPlayPressed logs the show-me click only while it is positive.
    /// </summary>
    private int _remainingStars;
    private bool _hasRemainingStars;
    /// <summary>
    /// Starts false and is read by Configure and HandleAskNow to pick between the iOS and non-iOS
    /// layouts and outcomes.
    /// </summary>
    private bool _isIOS = false;

    public SpriteText DialogTitleText;

    public UIButton CloseButton;
    public UIButton AskNowButton;
    public UIButton UnlockButton;
    
    public SpriteText PlayButtonIntro;
    public UIButton PlayButton;
    public SpriteText RedButtonText;
    public SpriteText RedButtonSubText;

    public GameObject LimitedOfferBanner;

    public SpriteText AskText;
    public GameObject FBSection;
    public GameObject FacebookUI;
    public GameObject PayUnlockSection;
    public GameObject RemainingStarsSection;
    
    public UIStateToggleBtn ButtonDiplomaIcon;
    public UIStateToggleBtn PlaqueDiplomaIcon;

    public GameObject OrText1;
    public GameObject OrText2;
    public GameObject Box1;
    public GameObject Box2;
    public SpriteText EarnRemainingText;
    public SpriteText CongratsText;
    public GameObject LoadingEgg;
    public GameObject ButtonStarIcon;
    public GameObject ButtonWobblinIcon;

    public GameObject ECreditContainer;
    public GameObject ExtraCreditBanner;
    public GameObject EggstraCreditBanner;

    public SpriteText LevelProgress;

    public override void Configure(UnlockLevelsInputData data)
    {
        QuestHistory history = QuestUtils.GetQuestHistory(data.Quest);
        // Only the newest unlocked quest keeps the Facebook section, the pay-to-unlock section and
        // the "or" boxes.
        bool isLatestQuest = QuestUtils.GetLastUnlockedQuest() == data.Quest;

        int stars = history.StarsEarned;
        int requirement = data.Quest.StarRequirement;
        // Example: 18 stars against a requirement of 20 gives true and a remaining count of 2; 20
        // or more stars gives false.
        _hasRemainingStars = stars < requirement;

        // User is seeing an unlock dialog that does not match the current quest.
        // This happens when the quests cascade faster than the dialogs are closed.
        if (isLatestQuest == false)
        {
            // Don't allow unlocking previous quests
            FBSection.SetActive(false);
            // Hiding both sections leaves the player no way to unlock or ask from an older quest's
            // dialog.
            PayUnlockSection.SetActive(false);
            
            // User may change level up and back down, resulting in a levelup history
            // that does not start at zero.  We remedy this by displaying it differently.          
            RemainingStarsSection.transform.localPosition = new Vector3(0, 30, -2);

            //if this is not last quest then show a badge of the next quest at top
            if (data.Quest.IsLastQuest == false)
            {
                // NextQuest is read only inside the IsLastQuest check, so it is never used for the
                // final quest.
                Quest next = data.Quest.NextQuest;
                CongratsText.text = next.HumanId;
                CongratsText.gameObject.SetActive(true);
            }
        }


        // Newest quest gives "Unlock More Levels". Otherwise owed stars give "Earn More Stars",
        // and a met requirement gives "Beat Your Scores!".
        string title = isLatestQuest ? "Unlock More Levels" : (_hasRemainingStars ? "Earn More Stars" : "Beat Your Scores!");
        DialogTitleText.text = title;
        // Both diploma icons show the campaign's diploma state and are then locked to it.
        ButtonDiplomaIcon.SetToggleState(QuestController.CurrentCampaign.DiplomaName);
        ButtonDiplomaIcon.EnableToggleState(false);
        PlaqueDiplomaIcon.SetToggleState(QuestController.CurrentCampaign.DiplomaName);
        PlaqueDiplomaIcon.EnableToggleState(false);
    
        OrText1.SetActive(isLatestQuest);
        OrText2.SetActive(isLatestQuest);
        Box1.SetActive(isLatestQuest);
        Box2.SetActive(isLatestQuest);

        _remainingStars = requirement - stars;
        string playButtonIntroText = string.Empty;

        // Cleared here so that only the locked-gate branch below shows a "Need N more stars" line.
        RedButtonSubText.text = string.Empty;

        if (_hasRemainingStars)
        {
            string trapName = string.Empty;

            string campaignId = QuestController.CurrentCampaign.Id;

            // Picks the trap name from the campaign id; any unknown id falls back to Wobblin.
            switch (campaignId)
            {
                case "main":
                    trapName = "Wobblin";
                    break;
                case "halloween":
                    trapName = "Zomblin";
                    break;
                case "aqua":
                    trapName = "Garglin";
                    break;
                default:
                    trapName = "Wobblin";
                    break;
            }

            // With the gate already open, the count runs to the quest's full StarCount. Example:
            // StarCount 30 and 18 stars in halloween gives "12 More Stars to Trap Zomblin", always
            // with plural Stars.
            if (history.IsGateUnlocked)
            {
                ShowECBanner();

                int remainingRequired = data.Quest.StarCount - stars;
                ButtonStarIcon.SetActive(false);
                ButtonWobblinIcon.SetActive(true);
                playButtonIntroText = remainingRequired + " More Stars to Trap " + trapName;
            }
            else
            {
                playButtonIntroText = "Earn More Stars to Unlock";
                // The singular is used only for exactly one: 1 gives "Need 1 more star", and 2
                // gives "Need 2 more stars".
                RedButtonSubText.text = "Need " + _remainingStars + " more " + (_remainingStars == 1 ? "star" : "stars");
            }
        }
        else if (stars < data.Quest.StarCount && history.IsGateUnlocked)
        {
            // Requirement met but not every star earned, with the gate open. Same banner and trap
            // icon as above, but the name here is always Wobblin, and 1 remaining gives "1 More
            // Star".
            ShowECBanner();

            int remainingRequired = data.Quest.StarCount - stars;
            ButtonStarIcon.SetActive(false);
            ButtonWobblinIcon.SetActive(true);
            playButtonIntroText = remainingRequired + " More " + (remainingRequired > 1 ? "Stars" : "Star") + " to Trap Wobblin";
        }
        else
        {
            // Reached when every star is earned, or when the requirement is met while the gate is
            // still locked.
            playButtonIntroText = "Beat Your High Scores";
        }

        PlayButtonIntro.text = playButtonIntroText;

        // Owed stars turn the red button into "Show Me"; otherwise it reads "Play".
        RedButtonText.text = (_hasRemainingStars == true) ? "Show Me" : "Play";

        // The earned/required text is filled, e.g. "18/20", but stays hidden.
        LevelProgress.Text = stars.ToString() + "/" + requirement.ToString();
        LevelProgress.gameObject.SetActive(false);

        CloseButton.AddInputDelegate(OnCloseButton);

        // Offline gives "Not Online" with the Facebook block at y 150. Online without Facebook
        // gives "Connect", and on non-iOS the offer banner with the block raised to 190. Already
        // linked gives the ask-friends text at 150.
        if (DragonAcademyController.InternetAvailability == DragonAcademyController.NetworkStatus.OFFLINE)
        {
            AskNowButton.spriteText.Text = "Not Online";
            FacebookUI.transform.localPosition = new Vector3(0, 150, FacebookUI.transform.localPosition.z);
        }
        else
        {
            // Membership in networks decides the text here, while HandleAskNow checks IsConnected
            // to decide the result.
            if (!ChaosSocial.Instance.IsInNetworks(ProviderType.Facebook))
            {
                AskNowButton.spriteText.Text = "Connect";
                Debug.Log("IOS ==== " + _isIOS);

                if (!_isIOS)
                {
                    AskText.Text = "Connect and Unlock Now!";
                    LimitedOfferBanner.SetActive(true);
                    // Display limited offer banner
                    FacebookUI.transform.localPosition = new Vector3(0, 190, FacebookUI.transform.localPosition.z);
                }
                else
                {
                    FacebookUI.transform.localPosition = new Vector3(0, 150, FacebookUI.transform.localPosition.z);
                }
            }
            else
            {
                AskText.Text = "Ask Friends to Unlock!";
                FacebookUI.transform.localPosition = new Vector3(0, 150, FacebookUI.transform.localPosition.z);
            }
        }

        

        // Runs after every branch that moves FacebookUI, so the loading egg takes the same height
        // (150 or 190) as the button it stands in for during login.
        LoadingEgg.transform.localPosition = new Vector3(0, FacebookUI.transform.localPosition.y, -1);
        AskNowButton.gameObject.SetActive(true);
        AskNowButton.SetInputDelegate(OnAskNowPressed);

        UnlockButton.SetInputDelegate(OnUnlockPressed);
        PlayButton.SetInputDelegate(OnPlayPressed);
    }

    /// <summary>
    /// Loads the setting under SettingsDialog.PUN_SETTING_KEY, defaulting to 1 when absent. A value
    /// of 1 shows the Eggstra banner and any other value shows the Extra banner, so exactly one of
    /// them is visible.
    /// </summary>
    private void ShowECBanner()
    {
        bool eggstraIsEnabled = LocalStorage.Instance.LoadInt(SettingsDialog.PUN_SETTING_KEY, 1) == 1;
        ExtraCreditBanner.SetActive(!eggstraIsEnabled);
        EggstraCreditBanner.SetActive(eggstraIsEnabled);
        ECreditContainer.SetActive(true);
    }

    private void OnCloseButton(ref POINTER_INFO ptr)
    {
        // Only a TAP closes the dialog; other pointer events are ignored.
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            _result = Response.CLOSE;
            AnimateOut();
        }
    }

    private void OnAskNowPressed(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            // Give facebook the opportunity to authenticate first.
            StartCoroutine(HandleAskNow());
        }
    }

    /// <summary>
    /// This handles the click on the ask/connect button.  It attempts to authenticate with facebook and then alerts
    /// the user that the request was sent.
    /// </summary>
    private IEnumerator HandleAskNow()
    {
        Debug.Log("DragonAcademyController.InternetAvailability = " + DragonAcademyController.InternetAvailability);
        // Status is checked again because it can change after Configure. When offline the
        // coroutine ends without setting a result, so the dialog stays open.
        if (DragonAcademyController.InternetAvailability == DragonAcademyController.NetworkStatus.OFFLINE)
        {
            AskNowButton.spriteText.Text = "Not Online";
            yield break;
        }

        // An existing Facebook connection closes the dialog with ASK and skips login.
        if (ChaosSocial.Instance.IsConnected(ProviderType.Facebook))
        {
            _result = Response.ASK;
            AnimateOut();
        }
        else
        {
            Analytics.TrackClick("unlock_level_help");

            // Don't allow more clicks on the button until the user presses ok.
            AskNowButton.gameObject.SetActive(false);
            // Hiding the button and showing the egg blocks repeat taps while login runs; both are
            // restored after the yield.
            LoadingEgg.SetActive(true);
            // Give user opportunity to connect to facebook.
            yield return StartCoroutine(DragonAcademyController.Instance.AuthenticateFacebook());

            LoadingEgg.SetActive(false);
            AskNowButton.gameObject.SetActive(true);
            
            if (ChaosSocial.Instance.IsConnected(ProviderType.Facebook))
            {
                AskNowButton.spriteText.Text = "Ask Now";
            }

            // On non-iOS, a fresh connection closes the dialog with FREEPASS and a failed one
            // brings back the offer banner. On iOS no result is set here.
            if (_isIOS == false)
            {
                if (ChaosSocial.Instance.IsConnected(ProviderType.Facebook))
                {
                    _result = Response.FREEPASS;
                    AnimateOut();
                }
                else
                {
                    LimitedOfferBanner.SetActive(true);
                    AskNowButton.spriteText.Text = "Try Later";
                }
            }

            // On either platform, a failed login leaves the button reading "Try Later" and the
            // dialog open.
            if (ChaosSocial.Instance.IsConnected(ProviderType.Facebook) == false)
            {
                AskNowButton.spriteText.Text = "Try Later";
            }
        }

        yield return null;
    }

    private void OnUnlockPressed(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            // Logged before the result is set, so every unlock tap is counted.
            Analytics.TrackClick("unlock_level_unlock");

            _result = Response.UNLOCK;
            AnimateOut();
        }
    }

    private void OnPlayPressed(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            // The show-me click is logged only while stars are owed; PLAY is returned either way.
            if (_remainingStars > 0)
            {
                Analytics.TrackClick("unlock_level_showme");
            }

            _result = Response.PLAY;
            AnimateOut();
        }
    }

    /// <summary>
    /// Simple click
    /// </summary>
    public override void AnimateOut()
    {
        // Nothing animates. Every handler that sets _result ends in this direct call to OnClick.
        OnClick();
    }

    public override void OnDestroy()
    {
        // Removes the handlers Configure set on these three buttons, then lets the base class
        // finish.
        AskNowButton.RemoveInputDelegate(OnAskNowPressed);
        UnlockButton.RemoveInputDelegate(OnUnlockPressed);
        PlayButton.RemoveInputDelegate(OnPlayPressed); 

        base.OnDestroy();
    }
}

/// <summary>
/// Data structure used as the argument for the Unlock Levels dialog.
/// </summary>
public class UnlockLevelsInputData
{
    /// <summary>
    /// Configure dereferences this quest at once, so it must not be null.
    /// </summary>
    public Quest Quest;

    public UnlockLevelsInputData(Quest quest)
    {
        Quest = quest;
    }
}
