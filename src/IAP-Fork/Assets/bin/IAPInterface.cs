/*
 * Wraps the Google and Amazon billing plugins behind static calls. A single persistent instance
 * subscribes in Start to only one store's events, chosen by the build's IsAmazonBuild flag. Static
 * flags record whether that store has answered and can be used. RequestProductData keeps its
 * callbacks and ids in static fields and turns store results into IAPInfo lists. PurchaseProduct
 * allows one purchase at a time: the router in flight sits in _activeRouter and later requests
 * queue in _pendingPurchases. MonitorPendingPurchases starts the next queued request once
 * FinishPurchase or OnPurchaseFail clears that router and the per-purchase events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;

public class IAPInterface : MonoBehaviour {

	public enum AppStore {
		NONE,
		APPLE,
		AMAZON,
		GOOGLE,
		FACEBOOK
	}
	
	/// <summary>
	/// The receipt handed to success handlers is the Base64 form that FinishPurchase builds from a
	/// store JSON receipt.
	/// </summary>
	public delegate void IAPPurchaseSuccessDelegate(ProductPurchaseRouter router, string receipt);
	public delegate void IAPFailOrCancelDelegate(ProductPurchaseRouter router, string error);
	
	/// <summary>
	/// These events hold only the handlers of the purchase in flight. PurchaseProduct adds to them,
	/// and FinishPurchase, OnPurchaseFail and ForgetPending set them to null, so handlers never
	/// fire for a later purchase.
	/// </summary>
	public static event IAPPurchaseSuccessDelegate _purchaseSucceededEvent;
	
	/* IAPInterface responds to this event when a transaction fails.
	 */
	public static event IAPFailOrCancelDelegate _purchaseFailEvent;
	
	public static event IAPFailOrCancelDelegate _purchaseCancelEvent;
	
	/// <summary>
	/// Passed to GoogleIAB.init in Start, but only on non-Amazon builds.
	/// </summary>
	public string m_Key = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
	
	private static bool _GoogleBillingEnabled = false;
	private static bool _AmazonEnabled = false;
	
	/// <summary>
	/// Separates "Google has not answered yet" from "Google answered unsupported".
	/// RequestProductData defers its inventory query only while this is false.
	/// </summary>
	private static bool _GoogleBillingResponded = false;
	/// <summary>
	/// Both Handled flags start true, meaning no request is in flight. RequestProductData sets both
	/// to false. Each store's failure handler calls the error callback only if the other store's
	/// flag is true again.
	/// </summary>
	private static bool _AmazonProductDataHandled = true;
	private static bool _GoogleProductDataHandled = true;
	
	/// <summary>
	/// Set when product data is requested before billing support is known. OnBillingSupported then
	/// runs the deferred query with ProductInfoIds.
	/// </summary>
	private static bool _GooglePendingInventoryQuery = false;
	/// <summary>
	/// Set by OnAmazonGetUserId and written into every Amazon receipt. While it is empty, a
	/// finished item-data request asks Amazon for it.
	/// </summary>
	private static string _AmazonUserId;
	
	/// <summary>
	/// True only after OnBillingSupported or a successful inventory query set the flag. It is false
	/// on Amazon builds even if the flag is set.
	/// </summary>
	public static bool GooglePlayEnabled()
	{
		return _GoogleBillingEnabled && !DragonAcademyController.BuildSettings.IsAmazonBuild;
	}
	
	public static bool AmazonEnabled()
	{
		// Becomes true only once an Amazon user id is known, so Amazon purchases fall through to
		// the no-store branch until then.
		return _AmazonEnabled;
	}
	
	/// <summary>
	/// A request queued while another purchase is in flight. It keeps PurchaseProduct's four
	/// arguments so the call can be replayed as it was made.
	/// </summary>
	private class PendingPurchase
	{
		public ProductPurchaseRouter Router;
		public IAPPurchaseSuccessDelegate OnSuccess;
		public IAPFailOrCancelDelegate OnFail;
		public IAPFailOrCancelDelegate OnCancelled;
	}
	private static List<PendingPurchase> _pendingPurchases;
	private static ProductPurchaseRouter _activeRouter;
	
	/// <summary>
	/// Keeps the first instance alive across scene loads and destroys later copies before they can
	/// replace the queue.
	/// </summary>
	void Awake() {
		if (s_instance != null) {
			Destroy(gameObject);
			return;
		}
		
		s_instance = this;
		DontDestroyOnLoad(gameObject);
		
		_pendingPurchases = new List<PendingPurchase>();
	}
	
	/// <summary>
	/// GoogleIAB.init answers through the billing-supported or not-supported events, so the
	/// handlers are attached before init is called. Both stores' purchase-failed events lead into
	/// OnPurchaseFail.
	/// </summary>
	public void Start()
	{
		if (!DragonAcademyController.BuildSettings.IsAmazonBuild)
		{
			GoogleIABManager.billingSupportedEvent += OnBillingSupported;
			GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupported;
	        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += OnGoogleIABPurchaseSuccess;
	        GoogleIABManager.purchaseFailedEvent += OnPurchaseFail;
	        GoogleIABManager.consumePurchaseFailedEvent += OnGoogleConsumeFail;
			
			GoogleIAB.init( m_Key );
		}
		else
		{
			AmazonIAPManager.onSdkAvailableEvent += OnAmazonSdkAvailable;
			AmazonIAPManager.purchaseSuccessfulEvent += OnAmazonPurchaseSuccessful;
			AmazonIAPManager.purchaseFailedEvent += OnPurchaseFail;
		}
		
		// The queue pump is started here and runs for the object's lifetime.
		StartCoroutine(MonitorPendingPurchases());
	}
	
	public static void ForgetPendingPurchases()
	{
		if (s_instance != null)
		{
			s_instance.ForgetPending();
		}
	}
	
	/// <summary>
	/// After this, no queued or in-flight purchase calls back. A late store answer reaches
	/// FinishPurchase or OnPurchaseFail, finds no handlers, and only resets state.
	/// </summary>
	public void ForgetPending()
	{
		_purchaseSucceededEvent = null;
		_purchaseFailEvent = null;
		_purchaseCancelEvent = null;
		
		_pendingPurchases = new List<PendingPurchase>();
		_activeRouter = null;
	}
	
	/// <summary>
	/// Waits in 0.25 s steps while a purchase is active, then takes at most one queued request per
	/// 1 s pass. PurchaseProduct sets _activeRouter again, or clears it when no store can be
	/// reached, so queued items run one at a time. For example, three queued requests with no store
	/// reachable fail about one second apart.
	/// </summary>
	public IEnumerator MonitorPendingPurchases()
	{
		while (true)
		{
			while (_activeRouter != null)
			{
				yield return new WaitForSeconds(0.25f);
			}
			
			if (_pendingPurchases != null && _pendingPurchases.Count > 0)
			{
				PendingPurchase data = _pendingPurchases[0];
				_pendingPurchases.RemoveAt(0);
				
				PurchaseProduct(data.Router, data.OnSuccess, data.OnFail, data.OnCancelled);
			}

			yield return new WaitForSeconds(1f);
		}
	}
	
	/// <summary>
	/// Marks Google as answered and enabled and turns off the plugin's signature check. The
	/// signature is instead packed into the receipt sent to the server. A query that
	/// RequestProductData deferred runs now.
	/// </summary>
	void OnBillingSupported()
	{
		_GoogleBillingResponded = true;
		_GoogleBillingEnabled = true;
		
		GoogleIAB.setAutoVerifySignatures(false);
		
		if (_GooglePendingInventoryQuery)
		{
			GoogleIABManager.queryInventorySucceededEvent += HandleGoogleIABManagerqueryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent += OnProductInfoFails;
			
			GoogleIAB.queryInventory(ProductInfoIds);
		}
	}
	
	/// <summary>
	/// Marks Google as answered, so later RequestProductData calls no longer defer. A deferred
	/// query is handed to OnProductInfoFails with the plugin's reason.
	/// </summary>
	void OnBillingNotSupported(String reason)
	{
		_GoogleBillingResponded = true;
		_GoogleBillingEnabled = false;
		
		if (_GooglePendingInventoryQuery)
		{
			OnProductInfoFails(reason);
		}
	}
	
	void OnAmazonSdkAvailable(bool available)
	{
	}
	
	
	#region Interface Query Methods and Implementation
	
	/// <summary>
	/// False until at least one store has been marked enabled.
	/// </summary>
	public static bool CanMakePayments(){
		return (_GoogleBillingEnabled || _AmazonEnabled);
	}
	
	/// <summary>
	/// Only one product-data request is tracked at a time; a second call overwrites the first
	/// call's callbacks and ids.
	/// </summary>
	private static Action<List<IAPInfo>> ProductInfoCallback;
	private static Action<string> ProductInfoFailCallback;
	private static string[] ProductInfoIds;
	/// <summary>
	/// For Google, the query is sent now if billing is known to be enabled, deferred if Google has
	/// not answered, and skipped if Google answered unsupported. On Amazon builds, the item data is
	/// requested and the user-id response handler is attached for later use.
	/// </summary>
	public static void RequestProductData(string[] IDs, Action<List<IAPInfo>> Callback, Action<string> ErrorCallback)
	{
		ProductInfoCallback = Callback;
		ProductInfoFailCallback = ErrorCallback;
		ProductInfoIds = IDs;
		
		_GoogleProductDataHandled = false;
		_AmazonProductDataHandled = false;
		
		if (_GoogleBillingEnabled)
		{
			GoogleIABManager.queryInventorySucceededEvent += HandleGoogleIABManagerqueryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent += OnProductInfoFails;
			
			GoogleIAB.queryInventory(IDs);
		}
		else if (!_GoogleBillingResponded && !DragonAcademyController.BuildSettings.IsAmazonBuild)
		{
			_GooglePendingInventoryQuery = true;
		}
		
		if (DragonAcademyController.BuildSettings.IsAmazonBuild)
		{
			AmazonIAPManager.itemDataRequestFinishedEvent += OnAmazonItemDataRequestFinished;
			AmazonIAPManager.itemDataRequestFailedEvent += OnAmazonItemDataRequestFailed;
			AmazonIAPManager.onGetUserIdResponseEvent += OnAmazonGetUserId;
			
			AmazonIAP.initiateItemDataRequest(IDs);
		}
	}
	
	/// <summary>
	/// Marks Google enabled, wraps each SKU in an IAPInfo, and calls the success callback once
	/// before clearing it and unsubscribing. Every owned purchase in the inventory is then consumed
	/// so it can be bought again.
	/// </summary>
	private static void HandleGoogleIABManagerqueryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> products)
	{
		_GoogleBillingEnabled = true;
		
		_GoogleProductDataHandled = true;
		List<IAPInfo> result = new List<IAPInfo>();
		foreach (GoogleSkuInfo product in products)
		{
			result.Add(new IAPInfo(product));
		}
		
		if (ProductInfoCallback != null)
		{
			ProductInfoCallback(result);
		}
		
		ProductInfoCallback = null;
		
		GoogleIABManager.queryInventorySucceededEvent -= HandleGoogleIABManagerqueryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent -= OnProductInfoFails;
		
		foreach (var purchase in purchases)
		{
			ConsumeGoogleProduct(purchase.productId);
		}
	}
	
	/// <summary>
	/// Converts the items as the Google handler does. Amazon becomes enabled here only if a user id
	/// is already known; otherwise a user-id request is sent and OnAmazonGetUserId enables it.
	/// </summary>
	private static void OnAmazonItemDataRequestFinished(List<string> unavailableProducts, List<AmazonItem> products)
	{
		_AmazonProductDataHandled = true;
		List<IAPInfo> result = new List<IAPInfo>();
		foreach (AmazonItem product in products)
		{
			result.Add(new IAPInfo(product));
		}
		
		if (ProductInfoCallback != null)
		{
			ProductInfoCallback(result);
		}
		ProductInfoCallback = null;
		
		AmazonIAPManager.itemDataRequestFinishedEvent -= OnAmazonItemDataRequestFinished;
		AmazonIAPManager.itemDataRequestFailedEvent -= OnAmazonItemDataRequestFailed;
		
		if (string.IsNullOrEmpty(_AmazonUserId))
		{
			AmazonIAP.initiateGetUserIdRequest();
		}
		else
		{
			_AmazonEnabled = true;
		}
	}
	
	/// <summary>
	/// Disables Amazon. The fixed error message is sent only if the Google side has also finished
	/// and Google is not enabled. Callbacks are cleared only in that case, so a pending Google
	/// result can still be delivered.
	/// </summary>
	private static void OnAmazonItemDataRequestFailed()
	{
		_AmazonEnabled = false;
		_AmazonProductDataHandled = true;
		
		if (_GoogleProductDataHandled)
		{
			if (!_GoogleBillingEnabled && ProductInfoFailCallback != null)
			{
				ProductInfoFailCallback("No IAP source could be found");
			}
			
			ProductInfoFailCallback = null;
			ProductInfoCallback = null;
		}
		
		AmazonIAPManager.itemDataRequestFinishedEvent -= OnAmazonItemDataRequestFinished;
		AmazonIAPManager.itemDataRequestFailedEvent -= OnAmazonItemDataRequestFailed;
	}
	
	/// <summary>
	/// Stores the user id used in Amazon receipts and enables Amazon purchasing.
	/// </summary>
	private static void OnAmazonGetUserId(string userId)
	{
		_AmazonUserId = userId;
		_AmazonEnabled = true;
	}
	
	/// <summary>
	/// Mirrors the Amazon failure handler: disables Google and passes the store's error on only if
	/// the Amazon side has finished and is not enabled.
	/// </summary>
	private static void OnProductInfoFails(string error)
	{
		_GoogleProductDataHandled = true;
		_GoogleBillingEnabled = false;
		
        GoogleIABManager.queryInventorySucceededEvent -= HandleGoogleIABManagerqueryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent -= OnProductInfoFails;
		
		if (_AmazonProductDataHandled)
		{
			if (!_AmazonEnabled && ProductInfoFailCallback != null)
			{
				ProductInfoFailCallback(error);
			}
			
			ProductInfoFailCallback = null;
			ProductInfoCallback = null;
		}
	}
	#endregion
	
	#region Purchasing Methods
	
	/// <summary>
	/// When a purchase is in flight, the request is queued and the events are left alone. Otherwise
	/// the router is claimed and Google is preferred over Amazon. The id is translated by that
	/// store's generator, for example "gems" becomes "10.gems". With no store, OnFail runs at once
	/// and the router is released so the queue continues.
	/// </summary>
	public static void PurchaseProduct(ProductPurchaseRouter router, IAPPurchaseSuccessDelegate OnSuccess,
		IAPFailOrCancelDelegate OnFail, IAPFailOrCancelDelegate OnCancelled)
	{
		if (_activeRouter != null)
		{
			PendingPurchase purchase = new PendingPurchase();
			purchase.Router = router;
			purchase.OnSuccess = OnSuccess;
			purchase.OnFail = OnFail;
			purchase.OnCancelled = OnCancelled;
			
			_pendingPurchases.Add(purchase);
			return;
		}
		
		_activeRouter = router;
		if (GooglePlayEnabled())
		{
			string id = ProductPurchaseRouter.GenerateProductId_Android(router.ProductId);
			
			_purchaseSucceededEvent += OnSuccess;
			
			_purchaseFailEvent += OnFail;
			
			GoogleIAB.purchaseProduct(id);
		}
		else if (AmazonEnabled())
		{
			string id = ProductPurchaseRouter.GenerateProductId_Amazon(router.ProductId);
			
			_purchaseSucceededEvent += OnSuccess;
			
			_purchaseFailEvent += OnFail;
			
			AmazonIAP.initiatePurchaseRequest(id);
		}
		else
		{
			OnFail(router, "No store could be reached");
			_activeRouter = null;
		}
	}
	
	/// <summary>
	/// Does nothing unless Google is currently usable.
	/// </summary>
	public static void ConsumeGoogleProduct(string sku)
	{
		if (GooglePlayEnabled())
		{
	        GoogleIAB.consumeProduct(sku);
		}
	}
	
    private static void OnGoogleConsumeFail(string error){
    }
	
	/// <summary>
	/// purchaseData is inserted as raw JSON and the signature is quoted; the doubled braces are
	/// literal braces in string.Format. For example, {"a":1} and S become { "product_data":
	/// {"a":1}, "signature": "S" }.
	/// </summary>
	private static void OnGoogleIABPurchaseSuccess( string purchaseData, string signature )
	{
		string receipt = string.Format("{{ \"product_data\": {0}, \"signature\": \"{1}\" }}", purchaseData, signature);
		FinishPurchase(receipt);
	}
	
	/// <summary>
	/// Builds the receipt from the stored Amazon user id and the receipt token, both quoted.
	/// </summary>
	private static void OnAmazonPurchaseSuccessful(AmazonReceipt receipt)
	{
		string receiptBody = string.Format("{{ \"user_id\": \"{0}\", \"token\": \"{1}\" }}", _AmazonUserId, receipt.token);
		FinishPurchase(receiptBody);
	}
	
	/// <summary>
	/// The receipt is Base64-encoded from UTF-8 only when a handler is attached; for example, "{}"
	/// becomes "e30=". The events and the active router are reset in every case, which lets the
	/// queue pump start the next purchase.
	/// </summary>
	private static void FinishPurchase(string receipt)
	{
		if (_purchaseSucceededEvent != null)
		{
			byte[] buffer = Encoding.UTF8.GetBytes(receipt);
			receipt = Convert.ToBase64String(buffer);
			
			_purchaseSucceededEvent(_activeRouter, receipt);
		}

		_purchaseSucceededEvent = null;
		_purchaseFailEvent = null;
		_purchaseCancelEvent = null;
		
		_activeRouter = null;
	}
	
	/// <summary>
	/// Logs the error and notifies the fail handlers with the active router. It then resets state
	/// the same way FinishPurchase does.
	/// </summary>
	private static void OnPurchaseFail( string error ){
		ClientSDK.Utils.Logger.LogError( error );
		if( _purchaseFailEvent != null ){
			_purchaseFailEvent( _activeRouter, error ); 
		}
		
		_purchaseSucceededEvent = null;
		_purchaseFailEvent = null;
		_purchaseCancelEvent = null;
		
		_activeRouter = null;
    }
	
	private static IAPInterface s_instance;
	
	#endregion
	
	/// <summary>
	/// Rebinds each target and method in the invocation list to delegate type T and recombines
	/// them. A null source returns null, and a single entry skips the combine.
	/// Delegate.CreateDelegate throws if a method's signature does not fit T.
	/// </summary>
	public static T CastDelegate<T>( System.Delegate source ) where T : class {
		if( source == null ){
			return null;
		}
		
		System.Delegate[] delegates = source.GetInvocationList();
		if( delegates.Length == 1 ){
			return Delegate.CreateDelegate( typeof( T ), delegates[0].Target, delegates[0].Method ) as T;
		}
		
		for( int i = 0; i < delegates.Length; ++i ){
			delegates[i] = Delegate.CreateDelegate( typeof( T ), delegates[i].Target, delegates[i].Method );
		}
		
		return Delegate.Combine( delegates ) as T;
	}
}
