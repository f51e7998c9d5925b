/*
 * Builds the Facebook-connect offer panel from the "fb_connect" offer config. It reads the first
 * product reward as a product id, writes that product's quantity and name into the message, and
 * parents the product's prefab under the offer image anchor.
 */
using System;
using ClientSDK.Renrevel;
using UnityEngine;

public class FacebookOfferMessage : MonoBehaviour
{
    public SpriteText MessageText;
    public GameObject OfferImage;
    public UIButton MessageButton;

    public void Init()
    {
        OfferConfig config = DataCache.Find<OfferConfig>("fb_connect");

        int productIdVal = Convert.ToInt32(config.ProductRewards[0]);
        ProductId productId = Product.GetEnumByValue(productIdVal);

        Product offerProduct = Product.GetProduct(productId);
        int quantity = offerProduct.Quantity;
     
        // The bracketed tags switch text colour so "FREE" stands out, and the plural is formed by
        // appending "s": quantity 3 with name "Potion" gives "Get 3 FREE Potions".
        MessageText.Text = "[#000000]" + "Get " + quantity + " [#38B729]FREE[#000000] " + offerProduct.Name + "s";
           
        // Image
        OfferImage.transform.localPosition = new Vector3(OfferImage.transform.localPosition.x, OfferImage.transform.localPosition.y, -29);
        GameObject offerImage = Product.GetPrefabForProduct(productId);

        offerImage.transform.parent = OfferImage.transform;

        offerImage.transform.localPosition = new Vector3(5, -15, 0);
        offerImage.transform.localScale = Vector3.one;
    }
}
