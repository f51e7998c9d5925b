/// <summary>
/// Data object to capture information returned from the IAPInterface.RequestProductData call
/// </summary>
using UnityEngine;
using System;

public class IAPInfo {
	
	/// <summary>
	/// Copies the Google SKU's product id, title, description, price and type. CurrencySymbol is
	/// set to the empty string rather than left null.
	/// </summary>
	public IAPInfo( GoogleSkuInfo info ){
		StoreId = info.productId;
		Title = info.title;
		Description = info.description;
		Price = info.price;
		Type = info.type;
		CurrencySymbol = string.Empty;
	}
	
	/// <summary>
	/// Applies the same mapping to an Amazon item, with its sku becoming StoreId. GetProductInfo
	/// later matches StoreId against the prefixed id.
	/// </summary>
	public IAPInfo( AmazonItem info ){
		StoreId = info.sku;
		Title = info.title;
		Description = info.description;
		Price = info.price;
		Type = info.type;
		CurrencySymbol = string.Empty;
	}
	
	public string StoreId { get; private set; }
	public string Title { get; private set; }
	public string Description { get; private set; }
	public string Price { get; private set; }
	public string CurrencySymbol { get; private set; }
	public string Type{ get; private set; }
	
	
}
