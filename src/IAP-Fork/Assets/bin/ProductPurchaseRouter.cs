/*
 * Pairs an IPurchaser with an untranslated product id so results can be routed back to the
 * requester. It also holds the per-store generators that turn that id into a store id. All four
 * generators prepend "10.", so "gems" becomes "10.gems".
 */
using UnityEngine;

/// <summary>
/// Routes in app purchase requests back to an IPurchaser
/// </summary>
public class ProductPurchaseRouter
{
	/// <summary>
	/// The generators are assignable static fields, so replacing one changes every caller's id
	/// translation for that store.
	/// </summary>
	public delegate string ProductIdGenerator( string productId );
	
	public static ProductIdGenerator GenerateProductId_iPhone = productId =>
	{
		return "10." + productId;
	};
	public static ProductIdGenerator GenerateProductId_Android = productId =>
	{
		return "10." + productId;
	};
	public static ProductIdGenerator GenerateProductId_Amazon = productId =>
	{
		return "10." + productId;
	};
	public static ProductIdGenerator GenerateProductId_Facebook = productId =>
	{
		return "10." + productId;
	};
	
	public ProductPurchaseRouter( IPurchaser purchaser, string productId )
	{
		Purchaser = purchaser;
		ProductId = productId;
	}
	
	public IPurchaser Purchaser { get; private set; }
	public string ProductId { get; private set; }
}
