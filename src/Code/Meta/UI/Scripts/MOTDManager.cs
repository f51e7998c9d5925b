/*
 * Shows at most one message-of-the-day dialog per 24 hours and cycles through the configured MOTD
 * records without repeats until all have been seen. A single persistent manager loads the
 * last-shown time and the seen ids from local storage, waits for static data, picks the first
 * unseen record and downloads its image. DisplayMOTD shows the dialog, records the showing and, if
 * the player accepts, runs the record's action: another dialog or a product purchase.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

using UnityEngine;

using ClientSDK;
using ClientSDK.Configs;
using ClientSDK.Renrevel;
using ClientSDK.Utils;

public enum MOTDAction {
    DIALOG,
    PURCHASE
}

/// <summary>
/// Config record loaded with the static data. ActionData is read as a dialog key for DIALOG and as
/// an integer product value for PURCHASE.
/// </summary>
[DataObjectConfig(RequestType = typeof(RailsGetConfigsWebRequest))]
public class MOTD : DataObject
{
    public string Id { get; private set; }
    public string Image;
    public string ButtonText;
    public MOTDAction Action;
    public string ActionData;
}

public class MOTDManager : UIScript {
    private const string MOTD_SEEN_KEY = "daMotdSeenKey";
    private const string MOTD_TIMESTAMP_KEY = "daMotdTimestampKey";
    
    private static MOTDManager s_instance;
    private DateTime _lastShowing;
    private List<string> _seen;
    private MOTD _motd;
    private Texture2D _motdImage;
    private List<MOTD> _all;

    /// <summary>
    /// On first access this finds or creates the "MOTD Manager" object and caches its component;
    /// Awake on that component keeps it alive across scene loads.
    /// </summary>
    public static MOTDManager Instance {
        get {
            if (s_instance == null) {
                GameObject go = GameObject.Find("MOTD Manager");
                if (go == null) {
                    go = new GameObject("MOTD Manager");
                    go.transform.position = Vector3.zero;
                    go.AddComponent<MOTDManager>();
                }

                s_instance = go.GetComponent<MOTDManager>();
            }

            return s_instance;
        }
    }

    public bool HasMOTD {
        get {
            // Ready only when a record and its image are both loaded and at least 24 hours have
            // passed since the last showing; DateTime.MinValue makes a first run pass.
            bool retVal = (_motd != null && _motdImage != null) && (DateTime.Now - _lastShowing).TotalHours >= 24; 

            if (!retVal) {
                // When the time window is open but data is missing, retrieval restarts in the
                // background and this call still returns false.
                if ((DateTime.Now - _lastShowing).TotalHours >= 24) {
                    StartCoroutine(RetrieveDependencies());
                }
            }
            
            return retVal;
        }
    }

    public void Awake() {
        DontDestroyOnLoad(gameObject);
        _lastShowing = DateTime.MinValue;
        _seen = new List<string>();
        StartCoroutine(RetrieveDependencies());
    }

    private IEnumerator RetrieveDependencies() {
        if (LocalStorage.Instance.HasKey(MOTD_TIMESTAMP_KEY)) {
            string dateStr = LocalStorage.Instance.LoadString(MOTD_TIMESTAMP_KEY);
            _lastShowing = DateTime.Parse(dateStr);
        }
        
        if (LocalStorage.Instance.HasKey(MOTD_SEEN_KEY)) {
            string[] previous = LocalStorage.Instance.LoadObject<string[]>(MOTD_SEEN_KEY);
            if (previous != null) {
                _seen = previous.ToList();
            }
        }
        
        // Records come from DataCache, so the loop polls every quarter second until static data
        // exists.
        while (!StaticData.HasData) {
            yield return new WaitForSeconds(0.25f);
        }
        _all = DataCache.Find<MOTD>().ToList();
        if (_all != null && _all.Count > 0) {
            // Example: with ids A, B, C and A, B already seen, C is chosen. With all three seen,
            // the seen list is cleared and stored, and A is chosen again.
            _motd = _all.FirstOrDefault(x => !_seen.Contains(x.Id));
            if (_motd == null) {
                _seen = new List<string>();
                LocalStorage.Instance.StoreObject(MOTD_SEEN_KEY, _seen.ToArray());
                _motd = _all[0];
            }
            WWW www = new WWW(_motd.Image);
            yield return www;
            // On a download error the image stays null, so HasMOTD stays false until a later
            // retrieval succeeds.
            if (www.error == null) {
                _motdImage = www.texture;
            }
        }
    }

    public IEnumerator DisplayMOTD() {
        if (!HasMOTD || UIScript.CurrentDialog != null) {
            yield break;
        }

        MOTDDialogData data = new MOTDDialogData {
            MOTD = _motd,
            Image = _motdImage
        };
        
        GameObject prefab = (GameObject) Resources.Load("Prefabs/Dialogs/MOTDDialog", typeof(GameObject));
        IAsyncRoutine<bool> dialog = ShowModalDialog<MOTDDialogData, bool>(prefab, data, false, true, true, 0.3f);
        yield return StartCoroutine(dialog);
        
        // The image is cleared and the time and seen id are stored before the action runs, so the
        // record counts as shown whatever the player does next.
        _motdImage = null;
        yield return new WaitForSeconds(0.2f);
        LocalStorage.Instance.StoreString(MOTD_TIMESTAMP_KEY, DateTime.Now.ToString());
        _seen.Add(_motd.Id);
        LocalStorage.Instance.StoreObject(MOTD_SEEN_KEY, _seen.ToArray());
        
        // A true dialog result runs the record's action; a false result skips it.
        if (dialog.Value) {
            switch (_motd.Action) {
                case MOTDAction.DIALOG:
                    yield return StartCoroutine(DisplayDialog(_motd.ActionData));
                    break;
                case MOTDAction.PURCHASE:
                    // ActionData must hold an integer; a value that maps to ProductId.NONE skips
                    // the purchase.
                    ProductId product = Product.GetEnumByValue(int.Parse(_motd.ActionData));
                    if (product != ProductId.NONE) {
                        IAsyncRoutine<ItemUnlockDialog.Response> purchase = DialogManager.Instance.ShowUnlockItem(Product.GetProduct(product));
                        yield return StartCoroutine(purchase);
                        if (purchase.Value == ItemUnlockDialog.Response.OK) {
                            ProductPurchaser.RewardProductOnClient(Product.GetProduct(product));
                            yield return StartCoroutine(AccountManager.Instance.Save());
                        }
                    }
                    break;
            }
        }
        // Cleared so HasMOTD returns false and starts a fresh selection once 24 hours pass.
        _motd = null;
    }

    /// <summary>
    /// For invite without a Facebook connection, authentication runs first and the invite is sent
    /// only if the connection then succeeds. Unknown keys do nothing.
    /// </summary>
    private IEnumerator DisplayDialog(string dialog) {
        switch (dialog) {
            case "chapters":
                yield return StartCoroutine(DialogManager.Instance.ShowQuestCampaignDialog());
                break;
            case "dragons":
                yield return StartCoroutine(ShowDragonSelection());
                break;
            case "invite":
                if (ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK)) {
                    FacebookRequests.Instance.SendInviteRequest();
                } else {
                    yield return StartCoroutine(DragonAcademyController.Instance.AuthenticateFacebook());
                    if (ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK)) {
                        FacebookRequests.Instance.SendInviteRequest();
                    }
                }
                break;
        }
    }

    private IEnumerator ShowDragonSelection() {
        GameObject prefab = (GameObject)Resources.Load("Prefabs/Dialogs/DragonSelectDialog", typeof(GameObject));
        // Reopens the selection dialog after each purchase attempt and exits on any other
        // response.
        while (true) {
            IAsyncRoutine<DragonSelectOutputData> dragonSelectDialog = ShowModalDialog<string, DragonSelectOutputData>(prefab, Account.Instance.PrivateData.CurrentFaction);
            yield return StartAndWaitFor(dragonSelectDialog);

            DragonSelectOutputData dragonSelectDialogOutput = dragonSelectDialog.Value;
            if (dragonSelectDialogOutput.Response == DragonSelectDialog.Response.PURCHASE) {
                yield return StartAndWaitFor(PurchaseDragon(dragonSelectDialogOutput.SelectedDragonId));
                yield return new WaitForSeconds(0.2f);
            } else {
                break;
            }
        }
    }

    /// <summary>
    /// Only the white, red and blue dragon ids map to products, and any other id ends without a
    /// dialog. The dragon is unlocked and the account saved only on an OK response.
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
        
        IAsyncRoutine<ItemUnlockDialog.Response> buyDragonDialog = DialogManager.Instance.ShowUnlockItem(Product.GetProduct(pid));
        yield return StartAndWaitFor(buyDragonDialog);
        ItemUnlockDialog.Response buyResult = buyDragonDialog.Value;

        if (buyResult == ItemUnlockDialog.Response.OK) {
            Account.Instance.PrivateData.UnlockDragon(dragonId);
            yield return StartCoroutine(AccountManager.Instance.Save());
        }
    }
}
