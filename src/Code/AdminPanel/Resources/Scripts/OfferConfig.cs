/*
 * Config record that lists an offer's reward products and an enabled flag; ApplyReward grants each
 * listed product to the client.
 */
using System;

using UnityEngine;
using ClientSDK;
using ClientSDK.Configs;
using ClientSDK.Renrevel;

[DataObjectConfig(RequestType = typeof(RailsGetConfigsWebRequest))]
public class OfferConfig : DataObject
{
    public string Id { get; private set; }
    public string HumanId { get; private set; }

    public string[] ProductRewards { get; private set; }
    public bool Enabled { get; private set; }

    public const string FB_CONNECT = "fb_connect";

    public void ApplyReward()
    {
        // Each entry is a numeric string, converted to an int, mapped to a product enum and
        // granted in list order.
        foreach (string product in ProductRewards) {
            int productID = Convert.ToInt32(product);
            
            Product prod = Product.GetProduct(Product.GetEnumByValue(productID));
            ProductPurchaser.RewardProductOnClient(Product.GetProduct(prod.ProductId));
        }
    }

}
