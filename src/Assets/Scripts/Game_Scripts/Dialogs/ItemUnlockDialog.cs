using System.Collections;
using System.Net;
using UnityEngine;
using ClientSDK.Utils;

public class ItemUnlockDialogInputData
{
    public Product Product;
    public Product BonusProduct;
    public int     Attempts;

    public ItemUnlockDialogInputData(Product product, Product bonus = null, int attempts = -1)
    {
        Product = product;
        BonusProduct = bonus;
        Attempts = attempts;
    }
}

public class ItemUnlockDialog : BaseDialog<ItemUnlockDialogInputData, ItemUnlockDialog.Response>,
        IPurchaser
{
    public enum Response
    {
        CLOSE,
        OK
    }

    private const float X_POS = 160.0f;
    private const float PURCHASE_TIMEOUT_SEC = 30.0f;
    private const string ESCROW_KEY = "daEscrowKey";

    protected ItemUnlockDialogInputData _data;

    public GameObject Frame;
    public GameObject Headmaster;
    public SpriteText Title;
    public SpriteText Subtitle;
    public SpriteText AdTipText;
    public GameObject ImageContainer;
    public GameObject ImageHolder;
    public SpriteText ItemCount;
    public GameObject ItemCountContainer;
    public UIButton IconButton;

    public Transform BonusMainItemPosition;
    public GameObject BonusImageContainer;
    public GameObject BonusImageHolder;
    public GameObject BonusCountContainer;
    public SpriteText BonusCount;

    public UIButton GreenButton;
    public SpriteText GreenButtonText;
    public SpriteText PriceText;
    public GameObject LoadingEgg;
    public UIButton CloseButton;
    public GameObject[] Arrows;
    public GameObject PlusIcon;

    private bool _attemptingPurchase             = false;
    private bool _emailPending                   = false;
    private bool _closePending                   = false;
    private string _receipt;
    private HttpStatusCode _statusCode;
    private string _productId;

    public override void Configure(ItemUnlockDialogInputData data)
    {
        StartCoroutine(ShowHeadmaster());

        _data = data;
        ClearEscrow();
        if(_data.Product == null)
        {
            Debug.LogError("Attempting to display unlock dialog with no product defined!");
            Dispose();
            return;
        }
        _productId = _data.Product.Id;
        
        GameObject prefab = Product.GetPrefabForProduct(_data.Product.ProductId);
        if(prefab != null)
        {
            prefab.transform.parent = ImageHolder.transform;
            SceneUtils.SetLayerRecursively(prefab.transform, "Dialogs");
            prefab.transform.localPosition = new Vector3(0f,0f,-10f);
        }

        if(_data.BonusProduct != null)
        {
            ImageContainer.transform.position = BonusMainItemPosition.position;
            foreach(GameObject arrow in Arrows)
            {
                arrow.SetActive(false);
            }

            prefab = Product.GetPrefabForProduct(_data.BonusProduct.ProductId);
            if(prefab != null)
            {
                prefab.transform.parent = BonusImageHolder.transform;
                SceneUtils.SetLayerRecursively(prefab.transform, "Dialogs");
                prefab.transform.localPosition = new Vector3(0f, 0f, -10f);
                prefab.transform.localScale = Vector3.one;
            }

            int qty = _data.BonusProduct.Quantity;
            if(qty > 1)
            {
                BonusCount.Text = qty.ToString();
            }
            else
            {
                BonusCountContainer.SetActive(false);
            }
        }
        else
        {
            PlusIcon.SetActive(false);
            BonusImageContainer.SetActive(false);
            BonusCountContainer.SetActive(false);
        }

        Title.Text    = data.Product.Title ?? data.Product.Name;
        Subtitle.Text = data.Product.Description ?? string.Empty;
        
        ItemCount.Text = data.Product.Quantity.ToString();

        if(data.Product.Quantity <= 1)
            ItemCountContainer.gameObject.SetActive(false);

        GreenButton.AddInputDelegate(OnGreenButtonPressed);
        IconButton.AddInputDelegate(OnGreenButtonPressed);
        CloseButton.AddInputDelegate(OnClosePressed);

        IAPInfo info = ProductPurchaser.GetProductInfo(_productId);
        if(info == null)
        {
            Subtitle.Text = "Uh oh! We can't find this item. Please make sure you're online.";
            GreenButtonText.Text = "Okay";
            PriceText.gameObject.SetActive(false);
            _closePending = true;
        }
        else
        {
            PriceText.Text = info.CurrencySymbol + info.Price;
            GreenButtonText.gameObject.SetActive(false);
            _closePending = _emailPending = _attemptingPurchase = false;
        }

        ExperimentGroup group = ExperimentManager.GetExperimentGroup("iAd", DragonAcademyController.AppStore, Account.Instance);
        if(group == null || group.Id == "control" || Account.Instance.PrivateData.PurchaseLog.HasPurchased)
            AdTipText.gameObject.SetActive(false);
    }

    private IEnumerator ShowHeadmaster()
    {
        yield return new WaitForSeconds(0.2f);
        Headmaster.transform.localScale = Vector3.zero;
        Headmaster.SetActive(true);
        StartCoroutine(iTween.ScaleTo(Headmaster, iTween.Hash(
                    "scale",      new Vector3(1, 1, 1),
                    "islocal",    true,
                    "time",       0.35f,
                    "easetype",   iTween.EaseType.spring)));
    }

    public virtual void OnGreenButtonPressed(ref POINTER_INFO ptr)
    {
        if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            // Cheat for QA
            if(AdminFlags.IsSet("adminFlagFreeIap"))
            {
                _result = Response.OK;
                AnimateOut();
                return;
            }

            if(_emailPending)
            {
                string body = string.Empty;
                string userId = Account.Instance.Id;
                string deviceModel = SystemInfo.deviceModel;
                string deviceName = string.Empty;
                if(PlatformUtils.IsAmazonDevice())
                    deviceName = "amazon";
                else deviceName = "android";

                string version = string.Empty;
                if(PlayerPrefs.HasKey("installed"))
                    version = PlayerPrefs.GetString("installed");
                if(!string.IsNullOrEmpty(version))
                    version = "Version: " + version;

                body = string.Format("\r\r\rDO NOT EDIT BELOW THIS LINE --------------------\r\r" +
                                        "{0}\r{1}\r{2}\r{3}\r{4}\r{5}\r{6}",
                                        userId, _receipt, _statusCode, _productId, deviceModel, deviceName, version);
                EtceteraAccess.ShowMailComposer("support@studio.example", "Dragon Academy Support - Purchase Verification Failed", body, true);
                _result = Response.CLOSE;
                AnimateOut();
                return;
            }
            else if(_closePending)
            {
                if(LocalStorage.Instance.HasKey(ESCROW_KEY))
                {
                    string escrowProduct = LocalStorage.Instance.LoadString(ESCROW_KEY, null);
                    if(escrowProduct.Equals(_productId))
                    {
                        ClearEscrow();
                        Analytics.TrackRedeemCompleted(_data.Product, _data.BonusProduct, true);
                        Analytics.FlushEvents(1);
                        _result = Response.OK;
                        AnimateOut();
                        return;
                    }
                    else
                    {
                        ClearEscrow();
                        _result = Response.CLOSE;
                        AnimateOut();
                        return;
                    }
                }
                else
                {
                    _result = Response.CLOSE;
                    AnimateOut();
                    return;
                }
            }
            else if(!_attemptingPurchase)
            {
                Analytics.TrackPurchaseOffered(_data.Product, _data.BonusProduct, true, _data.Attempts);
                Analytics.FlushEvents(1);
                _attemptingPurchase = true;
                LoadingEgg.SetActive(true);
                CloseButton.gameObject.SetActive(false);
                GreenButton.gameObject.SetActive(false);
                Subtitle.Text = "Talking To Store...";
                ProductPurchaser.Purchase(this, _productId);
            }
        }
    }

    public override void BackButtonPressed()
    {
        if(_attemptingPurchase)
        {
            return;
        }
        if(_closePending && LocalStorage.Instance.HasKey(ESCROW_KEY))
        {
            string escrowProduct = LocalStorage.Instance.LoadString(ESCROW_KEY, null);
            if(escrowProduct.Equals(_productId))
            {
                ClearEscrow();
                Analytics.TrackRedeemCompleted(_data.Product, _data.BonusProduct, true);
                Analytics.FlushEvents(1);
                _result = Response.OK;
                AnimateOut();
                return;
            }
            else
            {
                ClearEscrow();
                _result = Response.CLOSE;
                AnimateOut();
                return;
            }
        }
        else
        {
            _result = Response.CLOSE;
            AnimateOut();
            return;
        }
    }

    private void OnClosePressed(ref POINTER_INFO ptr)
    {
        if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            Analytics.TrackPurchaseOffered(_data.Product, _data.BonusProduct, false, _data.Attempts);
            Analytics.FlushEvents(1);
            _result = Response.CLOSE;
            AnimateOut();
        }
    }

    public override void AnimateIn()
    {
        base.AnimateIn();
    }

    public override void AnimateOut()
    {
        OnClick();

        if(_result == Response.OK)
        {
            GlobalAudio.Play("UI_Button_Buy");
        }     
    }

    public override void OnDestroy()
    {
        CloseButton.RemoveInputDelegate(OnClosePressed);
        GreenButton.RemoveInputDelegate(OnGreenButtonPressed);
        base.OnDestroy();
    }

    private void OnIapTimeout()
    {
        LoadingEgg.SetActive(false);
        // Give it to the player
        LocalStorage.Instance.StoreString(ESCROW_KEY, _productId);
        Subtitle.Text = "Your purchase has been processed. Enjoy!";
        CloseButton.gameObject.SetActive(true);
        GreenButton.gameObject.SetActive(true);
        GreenButtonText.gameObject.SetActive(true);
        GreenButtonText.Text = "Okay";
        PriceText.gameObject.SetActive(false);
        _closePending = true;
        _attemptingPurchase = false;
    }

    private void RevertPendingPurchase()
    {
        CancelInvoke("OnIapTimeout");
        ClearEscrow();
    }

    private void ClearEscrow()
    {
        LocalStorage.Instance.DeleteKey(ESCROW_KEY);
    }

    #region IPurchaser implementation
    public void PurchaseSuccess(string productId, ClientSDK.Renrevel.ApplicationClient<ServerMessage, Account, FriendData>.Responses.VerifyPurchaseResponse response, HttpStatusCode statusCode)
    {
        Analytics.TrackPurchaseCompleted(_data.Product, _data.BonusProduct, statusCode);
        Analytics.TrackRedeemCompleted(_data.Product, _data.BonusProduct, false);
        Analytics.FlushEvents(1);
        RevertPendingPurchase();
        LoadingEgg.SetActive(false);
        _result = Response.OK;
        AnimateOut();
    }
    public void RedeemFailed(string productId, string receipt, HttpStatusCode statusCode)
    {
        LoadingEgg.SetActive(false);
        Analytics.TrackPurchaseFailed(_data.Product, _data.BonusProduct, statusCode);
        Analytics.FlushEvents(1);
        RevertPendingPurchase();
        string body = string.Empty;
        
        if(EtceteraAccess.IsEmailAvailable())
        {
            body = "We were unable to verify your purchase. Press 'Send Report' to let us know of the problem.";
            CloseButton.gameObject.SetActive(true);
            GreenButton.gameObject.SetActive(true);
            GreenButtonText.gameObject.SetActive(true);
            PriceText.gameObject.SetActive(false);
            GreenButtonText.Text = "Send Report";
            _receipt = receipt ?? string.Empty;
            _statusCode = statusCode;
            _emailPending = true;
        }
        else
        {
            body = "We were unable to complete your purchase. Please try again later.";
            CloseButton.gameObject.SetActive(true);
            GreenButton.gameObject.SetActive(true);
            GreenButtonText.gameObject.SetActive(true);
            GreenButtonText.Text = "Okay";
            PriceText.gameObject.SetActive(false);
            _closePending = true;
        }
        Subtitle.Text = body;    
        _attemptingPurchase = false;    
    }

    public void StoreSuccess(string productId)
    {
        LoadingEgg.SetActive(true);
        Analytics.TrackIAPCompleted(_data.Product, _data.BonusProduct);
        Analytics.FlushEvents(1);
        RevertPendingPurchase();
        CloseButton.gameObject.SetActive(false);
        GreenButton.gameObject.SetActive(false);
        GreenButtonText.gameObject.SetActive(false);
        Subtitle.Text = "Talking To Store...";
        _closePending = false;
    }

    public void IapFailed(string productId, string error)
    {
        LoadingEgg.SetActive(false);
        Analytics.TrackIAPFailed(_data.Product, _data.BonusProduct, error);
        Analytics.FlushEvents(1);
        RevertPendingPurchase();
        Subtitle.Text = "We were unable to complete your purchase. Please try again later.";
        CloseButton.gameObject.SetActive(true);
        GreenButton.gameObject.SetActive(true);
        GreenButtonText.gameObject.SetActive(true);
        GreenButtonText.Text = "Okay";
        PriceText.gameObject.SetActive(false);
        _closePending = true;
        _attemptingPurchase = false;    
    }

    public void IapCancelled(string productId, string error)
    {
        RevertPendingPurchase();
        ResetDialog();
    }

    private void ResetDialog()
    {
        LoadingEgg.SetActive(false);
        CloseButton.gameObject.SetActive(true);
        GreenButton.gameObject.SetActive(true);
        Subtitle.Text = _data.Product.Description;
        GreenButtonText.gameObject.SetActive(false);
        PriceText.gameObject.SetActive(true);
        _attemptingPurchase = false;
        _closePending = _emailPending = false;
    }
    #endregion
}
