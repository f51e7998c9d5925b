// Stand-in for the Google Play in-app billing plugin (GoogleIAB, GoogleIABManager; outside library; no store is
// reached): billing is supported, inventory lists the ids asked for, purchases fail unpaid (see StoreStandIn).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

public class GooglePurchase
{
    public string productId;
}

public class GoogleSkuInfo
{
    public string productId;
    public string title;
    public string description;
    public string price;
    public string type;
}

public static class GoogleIABManager
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    public static event Action<string> purchaseFailedEvent;
    public static event Action<string> consumePurchaseFailedEvent;

    internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
    internal static void BillingNotSupported(string reason) { if (billingNotSupportedEvent != null) billingNotSupportedEvent(reason); }
    internal static void InventorySucceeded(List<GooglePurchase> owned, List<GoogleSkuInfo> skus) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(owned, skus); }
    internal static void InventoryFailed(string error) { if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error); }
    internal static void PurchaseAwaitingVerification(string data, string signature) { if (purchaseCompleteAwaitingVerificationEvent != null) purchaseCompleteAwaitingVerificationEvent(data, signature); }
    internal static void PurchaseFailed(string error) { if (purchaseFailedEvent != null) purchaseFailedEvent(error); }
    internal static void ConsumeFailed(string error) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }
}

public static class GoogleIAB
{
    static string s_key;
    static bool s_autoVerify = true;
    static readonly List<GooglePurchase> s_owned = new List<GooglePurchase>();

    public static void init(string publicKey)
    {
        s_key = publicKey;
        if (string.IsNullOrEmpty(publicKey))
            GoogleIABManager.BillingNotSupported("No public key given");
        else
            GoogleIABManager.BillingSupported();
    }

    public static void setAutoVerifySignatures(bool shouldVerify)
    {
        s_autoVerify = shouldVerify;
    }

    public static void queryInventory(string[] skus)
    {
        if (s_key == null)
        {
            GoogleIABManager.InventoryFailed("Billing is not set up: call init first");
            return;
        }
        // Titles here are the ids themselves and descriptions are empty, where Google Play gives
        // each product's own listed text.
        var infos = skus.Select(sku => new GoogleSkuInfo
        {
            productId = sku, title = sku, description = string.Empty, price = StoreStandIn.PriceOf(sku), type = "inapp"
        }).ToList();
        GoogleIABManager.InventorySucceeded(s_owned.ToList(), infos);
    }

    public static void purchaseProduct(string sku)
    {
        if (!StoreStandIn.SimulatePaidForTests)
        {
            GoogleIABManager.PurchaseFailed(StoreStandIn.UnpaidError);
            return;
        }
        s_owned.Add(new GooglePurchase { productId = sku });
        string data = new JObject
        {
            ["orderId"] = Guid.NewGuid().ToString("N"), ["productId"] = sku, ["purchaseState"] = 0,
            ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), ["purchaseToken"] = Guid.NewGuid().ToString("N")
        }.ToString(Newtonsoft.Json.Formatting.None);
        // Without auto-verification the caller checks the signature (made here with the public key) itself.
        string signature = string.Empty;
        // This SHA-256 hash of the data and key is not the RSA signature Google Play sends with a
        // purchase, which the public key verifies.
        if (!s_autoVerify)
            using (var sha = SHA256.Create())
                signature = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(data + s_key)));
        GoogleIABManager.PurchaseAwaitingVerification(data, signature);
    }

    public static void consumeProduct(string sku)
    {
        GooglePurchase owned = s_owned.FirstOrDefault(p => p.productId == sku);
        if (owned == null)
            GoogleIABManager.ConsumeFailed("Item not owned: " + sku);
        else
            s_owned.Remove(owned);
    }
}
