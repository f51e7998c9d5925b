// Stand-in for the Amazon in-app purchasing plugin (AmazonIAP, AmazonIAPManager; outside library; no store is
// reached): item data lists the skus asked for, the user id is the local test user's, purchases fail unpaid.
using System;
using System.Collections.Generic;
using System.Linq;

public class AmazonItem
{
    public string sku;
    public string title;
    public string description;
    public string price;
    public string type;
}

public class AmazonReceipt
{
    public string token;
}

public static class AmazonIAPManager
{
    public static event Action<bool> onSdkAvailableEvent;
    public static event Action<List<string>, List<AmazonItem>> itemDataRequestFinishedEvent;
    public static event Action itemDataRequestFailedEvent;
    public static event Action<string> onGetUserIdResponseEvent;
    public static event Action<AmazonReceipt> purchaseSuccessfulEvent;
    public static event Action<string> purchaseFailedEvent;

    internal static void ItemDataFinished(List<string> unavailable, List<AmazonItem> items) { if (itemDataRequestFinishedEvent != null) itemDataRequestFinishedEvent(unavailable, items); }
    internal static void UserId(string userId) { if (onGetUserIdResponseEvent != null) onGetUserIdResponseEvent(userId); }
    internal static void PurchaseSucceeded(AmazonReceipt receipt) { if (purchaseSuccessfulEvent != null) purchaseSuccessfulEvent(receipt); }
    internal static void PurchaseFailed(string error) { if (purchaseFailedEvent != null) purchaseFailedEvent(error); }
}

public static class AmazonIAP
{
    const string TestUserId = "amzn1.account.local-test-user";

    /// <summary>
    /// Every sku is reported available, titled with its own name, as a consumable with no
    /// description; the Amazon store answers with its catalogue data and lists unknown skus as
    /// unavailable.
    /// </summary>
    public static void initiateItemDataRequest(string[] skus)
    {
        var items = skus.Select(sku => new AmazonItem
        {
            sku = sku, title = sku, description = string.Empty, price = StoreStandIn.PriceOf(sku), type = "CONSUMABLE"
        }).ToList();
        AmazonIAPManager.ItemDataFinished(new List<string>(), items);
    }

    public static void initiateGetUserIdRequest()
    {
        AmazonIAPManager.UserId(TestUserId);
    }

    public static void initiatePurchaseRequest(string sku)
    {
        if (StoreStandIn.SimulatePaidForTests)
            AmazonIAPManager.PurchaseSucceeded(new AmazonReceipt { token = sku + ":" + Guid.NewGuid().ToString("N") });
        else
            AmazonIAPManager.PurchaseFailed(StoreStandIn.UnpaidError);
    }
}
