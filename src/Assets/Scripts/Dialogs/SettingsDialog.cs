using UnityEngine;
using ClientSDK.Renrevel;
using ClientSDK.Utils;

public class SettingsDialogInputData 
{
	public SettingsDialogInputData() { }
}

public class SettingsDialog : BaseDialog<SettingsDialogInputData, int>
{
	public const string PUN_SETTING_KEY = "daPunsToggleSetting";
	
	#region Inspector
	public SpriteText 	PlayerName;
	public POIFacebookPic FacebookPic;
	public GameObject	LoggedInText;
	public UIButton 	CloseButton;
	
	public UIStateToggleBtn PunCheckbox;
	public SpriteText		PunText;
	
	public SpriteText Version;
	#endregion
	
	#region Dialog Interface
	public override void Configure (SettingsDialogInputData data)
	{
		FacebookPic.gameObject.SetActive(true);
		
		bool isConnected = ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK);
		
		if(isConnected)
		{
			LoggedInText.GetComponent<SpriteText>().Text = "Logged in as:";
			FacebookPic.Init(Account.Instance, 0, "Default");
			
			if(Account.Instance != null)
				PlayerName.Text = Account.Instance.DisplayName ?? "Player";
		}
		else
		{
			LoggedInText.GetComponent<SpriteText>().Text = "Not Logged In";
			PlayerName.Text = string.Empty;
		}
		
		PunCheckbox.EnableToggleState(false);
		
		bool punSetting = true;
		if(LocalStorage.Instance.HasKey(PUN_SETTING_KEY))
		{
			punSetting = LocalStorage.Instance.LoadInt(PUN_SETTING_KEY, 1) == 1;
		}
		TogglePuns(punSetting);
		
		Version.Text = "Version " + DragonAcademyController.BuildSettings.BuildVersion;
	}
	
	private void OnStory()
	{
		SceneTransition.LoadLevel("Story", false, false);
	}
	
	private void OnWebsite()
	{
		Analytics.TrackClick("website_pressed");
		
		string url = DragonAcademyController.BuildSettings.IsAmazonBuild ? "http://dragongame.example/?source=kindle" : "http://dragongame.example";
		EtceteraAccess.ShowWebPage(url);
		AnimateOut();
	}
	
	private void OnSupportPressed()
	{
		Analytics.TrackClick("support_pressed");
		
		string accountId = Account.Instance != null ? Account.Instance.Id : string.Empty;
		string sessionId = DragonAcademyController.APIConnection.SessionId;
		string deviceModel = SystemInfo.deviceModel;
		string os = string.Empty;
#if UNITY_IPHONE
		os = "iphone";
#elif UNITY_ANDROID
		os = "android";
#endif
		string fbId = null;
		
		if(Account.Instance != null && Account.Instance.IsFacebookConnected)
		{
			var fbEntry = Account.Instance.GetProvider(ProviderType.FACEBOOK);
			fbId = fbEntry.Uid;
		}
		
		string bodyText = string.Format("Tell us how we can help you.<br /><br /><p>DO NOT EDIT BELOW THIS LINE --------------------<br />{0}:{1}:{2}:{3}:{4}:{5}</p>", accountId, sessionId, DragonAcademyController.BuildSettings.BuildVersion, deviceModel, os, 
										Account.Instance != null && Account.Instance.IsFacebookConnected ? fbId : string.Empty);
		EtceteraAccess.ShowMailComposer("support@gamestudio.example", "Dragon Academy Support", bodyText, true);
		AnimateOut();
	}
	
	private void OnPunsPressed()
	{
		Analytics.TrackClick("puns_pressed");
		
		TogglePuns(PunCheckbox.StateName == "Checked" ? false : true);
	}
	
	public override void AnimateOut ()
	{
		OnClick();
	}
	
	private void TogglePuns(bool puns)
	{
		PunCheckbox.SetToggleState(puns ? "Checked" : "Unchecked");
		PunText.Text = puns ? "Puns: Eggnabled" : "Puns: Disabled";
		LocalStorage.Instance.StoreInt(PUN_SETTING_KEY, puns ? 1 : 0);
	}
	
	#endregion
}
