/*
 * Registers the device for remote push once the player reaches the Quests scene with progress in
 * the "main" campaign, then stores the returned device id on the account. GCM is preferred when
 * supported, otherwise ADM. That order applies to event subscription, registration and the id
 * prefix alike. Handlers are attached in OnEnable and removed in OnDisable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PushRegistrar : BaseScript
{
    /// <summary>
    /// Set only in Start. OnRemoteNotificationReceived measures against it to decide autoLoad.
    /// </summary>
    private DateTime _lastEntryToApp;

    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

	public void OnApplicationPause(bool pause)
	{
	    ProcessPendingMessages();
	}
	
	public void Start()
    {
        _lastEntryToApp = DateTime.Now;
        StartCoroutine(StartCo());
    }

    protected IEnumerator StartCo()
    {
        // Polls once per frame until an account exists and the Quests level is loaded.
        while (Account.Instance == null || Application.loadedLevelName != "Quests")
        {
            yield return null;
        }

        CampaignHistory campaignHistory = Account.Instance.PrivateData.GetQuestLogByCampaignId("main");
        // A quest index above zero means the first quest is finished; otherwise no registration
        // happens in this session.
        if (campaignHistory != null && campaignHistory.CurrentQuestIndex > 0) //they've finished their first quest (and played at least one puzzle)
        {
            // The prompt is tracked only while the account has no device ids yet.
            if (Account.Instance.DeviceIds == null || Account.Instance.DeviceIds.Count == 0) //prompt once per install on the off-chance they clear out their data (to get better funnel metrics)
            {
                Analytics.Track("permission_notif_prompt");
            }
        
            Register();
            ProcessPendingMessages();
        }
        
        yield return null;
    }

    public void OnEnable()
    {
        RegisterEvents();
    }

    public void OnDisable()
    {
        DeregisterEvents();
    }

    /// <summary>
    /// Subscribes to one provider only, chosen the same way as Register so that callbacks match the
    /// provider registered.
    /// </summary>
    private void RegisterEvents()
    {
        if (GcmManager.Instance.IsSupported())
        {
            GcmManager.RegistrationFailed += OnRemoteRegistrationFailed;
            GcmManager.RegistrationSucceeded += OnRemoteRegistrationSucceeded;
            GcmManager.MessageReceived += OnRemoteNotificationReceived;
        }
        else if (AdmManager.Instance.IsSupported())
        {
            AdmManager.RegistrationFailed += OnRemoteRegistrationFailed;
            AdmManager.RegistrationSucceeded += OnRemoteRegistrationSucceeded;
            AdmManager.MessageReceived += OnRemoteNotificationReceived;
        }
    }

    private void DeregisterEvents()
    {
        // Repeats the same provider check so that the handlers removed are the ones added.
        if (GcmManager.Instance.IsSupported())
        {
            GcmManager.RegistrationFailed -= OnRemoteRegistrationFailed;
            GcmManager.RegistrationSucceeded -= OnRemoteRegistrationSucceeded;
            GcmManager.MessageReceived -= OnRemoteNotificationReceived;
        }
        else if (AdmManager.Instance.IsSupported())
        {
            AdmManager.RegistrationFailed -= OnRemoteRegistrationFailed;
            AdmManager.RegistrationSucceeded -= OnRemoteRegistrationSucceeded;
            AdmManager.MessageReceived -= OnRemoteNotificationReceived;
        }
    }

    private void Register()
    {
        if (GcmManager.Instance.IsSupported())
        {
            // Registers
            GcmManager.Instance.Register();
        }
        else if (AdmManager.Instance.IsSupported())
        {
            // Registers
            AdmManager.Instance.Register();
        }
    }

    private void ProcessPendingMessages()
    {
    }

    private void OnRemoteRegistrationFailed(string error)
    {
        ClientSDK.Utils.Logger.LogError("OnRemoteRegistrationFailed: " + error);
    }

    private void OnRemoteRegistrationSucceeded(string deviceId)
    {
        // A null or empty id is ignored.
        if (string.IsNullOrEmpty(deviceId)) //older messaging model
        {
            return;
        }

        StartCoroutine(UpdateDeviceIdsWhenAvailable(deviceId));
    }

    private IEnumerator UpdateDeviceIdsWhenAvailable(string deviceId)
    {
        ClientSDK.Utils.Logger.Log("Received push device ID: " + deviceId);

        // Waits for the account before touching DeviceIds.
        yield return WaitUntil(() => Account.Instance != null);

        if (Account.Instance.DeviceIds == null)
        {
            Account.Instance.DeviceIds = new List<string>();
        }

        // Drops an unprefixed copy of this id. For example, "abc" is removed and "googleplay:abc"
        // is added.
        Account.Instance.DeviceIds.RemoveAll(x => x.Equals(deviceId)); //remove just the raw ID (can't selectively remove with the prefix in case of reinstalls to new OSes)            

        string formattedId = string.Format("{0}:{1}", GetDeviceIdPrefix(), deviceId);
        if (!Account.Instance.DeviceIds.Contains(formattedId))
        {
            Account.Instance.DeviceIds.Add(formattedId);
            // The grant is tracked only when this id becomes the only one in the list.
            if (Account.Instance.DeviceIds.Count == 1) //track the grant once per install, when the first ID is added
            {
                Analytics.Track("permission_notif_grant");
            }
        }
    }

    private string GetDeviceIdPrefix()
    {
        string result = string.Empty;

        if (GcmManager.Instance.IsSupported())
        {
            result = "googleplay";
        }
        else if (AdmManager.Instance.IsSupported())
        {
            result = "amazon";
        }

        return result;
    }

    private void ProcessNotificationValues(IDictionary values, bool autoLoad)
    {
    }

    private void OnRemoteNotificationReceived(IDictionary values)
    {
        ClientSDK.Utils.Logger.Log("OnRemoteNotificationReceived");

        // The value is true when the notification arrives within 1000 ms of Start; at 400 ms it is
        // true, and at 1500 ms it is false.
        bool autoLoad = (DateTime.Now - _lastEntryToApp).TotalMilliseconds < 1000;
        ProcessNotificationValues(values, autoLoad);
    }
}
