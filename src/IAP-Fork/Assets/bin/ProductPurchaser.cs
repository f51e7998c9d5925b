/*
 * Drives the client side of purchases. A single persistent instance waits for static data, then
 * asks IAPInterface for store listings of every cached product, retrying every 30 s on failure.
 * Purchase wraps the requester in a ProductPurchaseRouter and queues it with IAPInterface. On
 * store success, RedeemProduct sends the receipt to the server and reports the outcome to the
 * router's IPurchaser. RetryRedemptions re-sends stored receipts one by one, and
 * RewardProductOnClient grants items locally after the unlock dialog.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System;

using UnityEngine;

using ClientSDK.Renrevel;
using ClientSDK.Utils;

using Object=UnityEngine.Object;

public class ProductPurchaser : BaseScript {

	/// <summary>
	/// Raised after an honors diploma grant.
	/// </summary>
	public static event Action OnUnlockZone;
    	
    /// <summary>
    /// A null product or a quantity of zero or less grants nothing. Quantity applies only to
    /// boosters: lives are refilled in full and dragons unlock by a colour key. An id with no
    /// matching case grants nothing.
    /// </summary>
    public static void RewardProductOnClient( Product product )
    {
        if( product == null ){
            return;
        }
		
		int quantity = product.Quantity;
		if( quantity <= 0 ){
			return;
		}

		UnityEngine.Debug.Log( "ProductPurchaser.RewardProductOnClient() product.ProductId = " + product.ProductId );
		switch( product.ProductId )
        {
			case ProductId.DRAGON_POWER_BOOSTER:
                Account.Instance.PrivateData.AddBoosters( BoosterType.DRAGON_POWER, quantity );
				break;
			case ProductId.EGG_COMBO_BOOSTER:
                Account.Instance.PrivateData.AddBoosters( BoosterType.EGGS, quantity );
				break;
			case ProductId.RAINBOW_EGG_BOOSTER:
                Account.Instance.PrivateData.AddBoosters( BoosterType.RAINBOW, quantity );
				break;
			case ProductId.RAINBOW_WAND:
                Account.Instance.PrivateData.AddBoosters( BoosterType.WAND, quantity );
				break;
            case ProductId.RUNIC_HAMMER:
                Account.Instance.PrivateData.AddBoosters( BoosterType.HAMMER, quantity );
                break;
			case ProductId.EXTRA_LIVES:
				Account.Instance.PrivateData.RefillLives();
				break;
			case ProductId.HONORS_DIPLOMA:
				// Always adds five diplomas to the current campaign, whatever the quantity; a
				// quantity of 3 still gives five.
				for( int c = 0; c < 5; c ++ ){
					Account.Instance.PrivateData.AddDiploma( QuestController.CurrentCampaign.Id );
				}
				
				if( OnUnlockZone != null ){
					OnUnlockZone();
				}
				
				break;
			case ProductId.FROSTY:
				Account.Instance.PrivateData.UnlockDragon("white");
				break;
			case ProductId.THUNDERLINA:
				Account.Instance.PrivateData.UnlockDragon("blue");
				break;
			case ProductId.POKEY:
				Account.Instance.PrivateData.UnlockDragon("red");
				break;
        }
    }
    /// <summary>
    /// Requires the persistent instance to exist; when s_instance is null this call throws
    /// NullReferenceException.
    /// </summary>
    public static void PromptPurchase( Product product )
    {
        s_instance.BuyItem( product );
    }
    public void BuyItem( Product product )
	{
		StartCoroutine( BuyItemCo( product ) );
	}
	
	/// <summary>
	/// Involves no store. After a 0.2 s delay the unlock dialog is shown, and only an OK response
	/// grants the product and saves the account locally.
	/// </summary>
	private IEnumerator BuyItemCo( Product product )
	{
		yield return new WaitForSeconds(0.2f);

		IAsyncRoutine<ItemUnlockDialog.Response> unlockItemDialog = DialogManager.Instance.ShowUnlockItem(product, null, -1);
		yield return StartAndWaitFor(unlockItemDialog);

		if( unlockItemDialog.Value == ItemUnlockDialog.Response.OK )
		{
			RewardProductOnClient( product );

			Account.SaveLocal( false );
		}
	}

	/// <summary>
	/// Returns null until a listing arrives. The id goes through the same iPhone generator
	/// RetrieveProductData used for the request, so "gems" is looked up as "10.gems". The search is
	/// linear by StoreId.
	/// </summary>
	public static IAPInfo GetProductInfo(string productId){
		if(ProductInfo == null){
			return null;
		}
		
		string storeProductId = ProductPurchaseRouter.GenerateProductId_iPhone( productId );
		foreach( IAPInfo info in ProductInfo ){
			if( info.StoreId == storeProductId ){
				return info;
			}
		}
		
		return null;
	}
	
	#region Interface Implementation
	
	/// <summary>
	/// With no instance, the request is logged and dropped and the purchaser receives no callback.
	/// </summary>
	public static void Purchase( IPurchaser purchaser, string productId )
	{
		ProductPurchaseRouter router = new ProductPurchaseRouter( purchaser, productId );
		
		if( s_instance != null )
		{
			s_instance.BuyProduct( router );
		}
		else
		{
			ClientSDK.Utils.Logger.LogError( "Attempted to purchase a product and ProductPurchaser was not ready" );
		}
	}
	
	/// <summary>
	/// Does nothing when no instance exists.
	/// </summary>
	public static void RetryRedemptions( PendingReceipt[] receipts, Action<PendingReceipt> successCallback, Action<PendingReceipt> expiredCallback ){
		if( s_instance != null ){
			s_instance.RetryRedemptionsLocal( receipts, successCallback, expiredCallback );
		}
	}
	
	#endregion
	
	#region MonoBehaviour
	
	private static ProductPurchaser s_instance;
	
	/// <summary>
	/// Keeps the first instance across scene loads and destroys later copies.
	/// </summary>
	public void Awake()
	{
		if( s_instance == null )
		{
			s_instance = this;
			DontDestroyOnLoad( gameObject );
		}
        else
        {
            Object.Destroy( gameObject );
        }
    }
	
	public IEnumerator Start()
	{
		// Wait for the entire local data to be available. RetrieveProductData will
		// invoke queries on the StaticData object to make product information lookups
		// and would fail with a NullReferenceException.
		yield return WaitUntil( new AsyncCondition( () => StaticData.HasData ) );
		StartCoroutine( RetrieveProductData( 0f ) );
	}
	
	#endregion

	/// <summary>
	/// Null until the first successful listing; each later result replaces it entirely.
	/// </summary>
	private static List<IAPInfo> ProductInfo;
	/// <summary>
	/// Builds store ids from every cached Product. With no products, no request is sent and no
	/// retry is scheduled.
	/// </summary>
	private IEnumerator RetrieveProductData( float delaySeconds )
	{
		if( delaySeconds > 0f ){
			yield return new WaitForSeconds( delaySeconds );
		}
		
		var products =  DataCache.Find<Product>().ToList();
		List<string> tmp = new List<string>();
		foreach(Product p in products){
			tmp.Add( ProductPurchaseRouter.GenerateProductId_iPhone( p.Id ) );
		}
		string[] productIds = tmp.ToArray();
		
		if( productIds.Length > 0 )
		{
			// Request for Product information
			IAPInterface.RequestProductData( productIds, OnProductData, OnProductDataFailed );
		}
	}
	
	private void OnProductData( List<IAPInfo> info )
	{		
		ProductInfo = info;
	}
	
	/// <summary>
	/// Each failure schedules one more attempt 30 s later, so requests repeat until one succeeds.
	/// </summary>
	private void OnProductDataFailed( string error )
	{
		ClientSDK.Utils.Logger.Log( "Couldn't retrieve product listing from store: " + error );
		StartCoroutine( RetrieveProductData( 30 ) );
	}
	
    
	#region Purchaser Implementation
	
	/// <summary>
	/// A null product id is rejected here, before the request reaches the IAPInterface queue.
	/// </summary>
	public void BuyProduct( ProductPurchaseRouter router )
	{
		if( router.ProductId == null )
		{
			ClientSDK.Utils.Logger.LogError( "Attempting to purchase a product without a product specified!" );
			return;
		}
		
		IAPInterface.PurchaseProduct( router, OnIAPSuccess, OnIAPFail, OnIAPCancelled );
	}
	
	public void RetryRedemptionsLocal( PendingReceipt[] receipts, Action<PendingReceipt> successCallback, Action<PendingReceipt> expiredCallback )
	{
		StartCoroutine( RetryRedemptionsCo( receipts, successCallback, expiredCallback ) );
	}
	
	/// <summary>
	/// Receipts are verified one after another. On success, the caller is notified, the receipt is
	/// removed and, on Google, consumed. A 409 Conflict removes it silently. Any other outcome
	/// expires it once Attempts exceeds 5 and otherwise counts an attempt: Attempts 5 is marked and
	/// kept, while Attempts 6 is expired and removed.
	/// </summary>
	IEnumerator RetryRedemptionsCo( PendingReceipt[] receipts, Action<PendingReceipt> successCallback, Action<PendingReceipt> expiredCallback )
	{
		foreach( PendingReceipt receipt in receipts )
		{
			var request = new ApplicationClient<ServerMessage, Account, FriendData>.Requests.VerifyPurchaseRequest() { Store = receipt.StoreType, StoreReceipt = receipt.Receipt };
			var call = DragonAcademyController.AppClient.VerifyPurchase(
					request,
					userId: Account.Instance.Id,
					authToken: Account.Instance.AuthToken );
			
			yield return WaitFor( call );
			
			if( call.HasResponse )
			{
				successCallback( receipt );
				PendingReceipts.RemoveReceipt( receipt );
				
				// The stored ProductId is untranslated, so it goes through the Android generator
				// before consumption.
				if (IAPInterface.GooglePlayEnabled())
				{
					IAPInterface.ConsumeGoogleProduct( ProductPurchaseRouter.GenerateProductId_Android( receipt.ProductId) );
				}
			}
		    else if( call.HasError && call.Error.StatusCode == HttpStatusCode.Conflict ) 
			{
				// If the server already recorded this transaction, no more redemptions are needed
				PendingReceipts.RemoveReceipt( receipt );
			}
			else
		    {
				if( receipt.Attempts > 5 )
				{
					expiredCallback( receipt );
					PendingReceipts.RemoveReceipt( receipt );
				}
				else
				{
					PendingReceipts.MarkAttempt( receipt );
				}
		    }
		}
		
		yield break;
	}
	
	#endregion

    #region IAP Interface Delegates

    /// <summary>
    /// With a missing router or product, RedeemFailed is reported with 410 Gone when a router
    /// exists, and nothing is sent to the server. Otherwise the purchaser is told the store step
    /// succeeded. Redemption then uses the name of whichever store is enabled now; if neither is
    /// enabled, no redemption starts.
    /// </summary>
    void OnIAPSuccess( ProductPurchaseRouter router, string receiptString )
	{
		if (router == null || router.ProductId == null)
		{
			ClientSDK.Utils.Logger.LogError("Redemption failed. Purchase router or its product was null on IAP success!");
			if (router != null)
			{
				router.Purchaser.RedeemFailed(null, receiptString, HttpStatusCode.Gone);
			}
			return;
		}
		
		ClientSDK.Utils.Logger.Log( "OnIAPSuccess for " + router.ProductId );
		
		router.Purchaser.StoreSuccess( router.ProductId );
		
		if (IAPInterface.GooglePlayEnabled())
			StartCoroutine( RedeemProduct( "googleplay", receiptString, router ) );
		else if (IAPInterface.AmazonEnabled())
			StartCoroutine( RedeemProduct( "amazon", receiptString, router ) );
	}
	
	/// <summary>
	/// The router comes from IAPInterface's active router, or from the original request when no
	/// store could be reached.
	/// </summary>
	void OnIAPFail( ProductPurchaseRouter router, string error )
	{
		router.Purchaser.IapFailed( router.ProductId, error );
	}
	
	void OnIAPCancelled(ProductPurchaseRouter router, string error)
	{
		router.Purchaser.IapCancelled( router.ProductId, error );
	}
	
	/// <summary>
	/// A server response reports PurchaseSuccess with status OK. Status 400, 401 or 409 reports
	/// RedeemFailed with the receipt. Any other error, or no error and no response, still goes
	/// through PurchaseSuccess with a null response; the status is the error's code, or 300
	/// Ambiguous when there is no error.
	/// </summary>
	IEnumerator RedeemProduct(string store, string receiptString, ProductPurchaseRouter router)
	{
		var request = new ApplicationClient<ServerMessage, Account, FriendData>.Requests.VerifyPurchaseRequest() { Store = store, StoreReceipt = receiptString };
		var call = DragonAcademyController.AppClient.VerifyPurchase(
				request,
				userId: Account.Instance.Id,
				authToken: Account.Instance.AuthToken );
		
		yield return WaitFor( call );
		
		if( call.HasResponse )
		{
			router.Purchaser.PurchaseSuccess( router.ProductId, call.Response, HttpStatusCode.OK );
		}
		else
		{
			HttpStatusCode[] reject = new HttpStatusCode[] { HttpStatusCode.BadRequest, HttpStatusCode.Unauthorized, HttpStatusCode.Conflict };
			
			if( call.HasError && Array.IndexOf( reject, call.Error.StatusCode ) > -1 )
			{
				router.Purchaser.RedeemFailed( router.ProductId, receiptString, call.Error.StatusCode );
			}
			else
			{
                HttpStatusCode statusCode = HttpStatusCode.Ambiguous;
                if (call.HasError)
                {
                    statusCode = call.Error.StatusCode;
                }
				router.Purchaser.PurchaseSuccess( router.ProductId, null, statusCode );
			}
		}
		
		// On Google the product is consumed after every outcome, rejections included.
		if (IAPInterface.GooglePlayEnabled())
		{
			IAPInterface.ConsumeGoogleProduct( ProductPurchaseRouter.GenerateProductId_Android( router.ProductId) );
		}
	}
	#endregion
}
