using System;

using UnityEngine;

using ClientSDK.Renrevel;

/// <summary>
/// A thing the store sells, as the product data lists it. Its Id is the ProductId's number as text.
/// </summary>
public class Product : DataObject
{
	public string Id { get; private set; }
	public string Name { get; private set; }
	public string Title { get; private set; }
	public string Description { get; private set; }
	public int Quantity { get; private set; }
	public int PriceTier { get; private set; }

	public ProductId ProductId
	{
		get
		{
			int value;
			return int.TryParse( Id, out value ) ? GetEnumByValue( value ) : ProductId.NONE;
		}
	}

	public static Product GetProduct( ProductId productId )
	{
		return DataCache.Find<Product>( ( (int)productId ).ToString() );
	}

	public static ProductId GetEnumByValue( int value )
	{
		return Enum.IsDefined( typeof( ProductId ), value ) ? (ProductId)value : ProductId.NONE;
	}

	/// <summary>
	/// A new copy of the product's picture (Resources/Prefabs/Products/{ProductId}), or null when it has none.
	/// </summary>
	public static GameObject GetPrefabForProduct( ProductId productId )
	{
		GameObject prefab = Resources.Load( "Prefabs/Products/" + productId, typeof( GameObject ) ) as GameObject;
		return prefab != null ? (GameObject)UnityEngine.Object.Instantiate( prefab ) : null;
	}
}
