// Stand-in switch for the store plugins below (outside libraries; no store is reached): every store answers unpaid,
// so a purchase fails through its failure event, unless a test itself sets SimulatePaidForTests. Product lists give
// back the ids asked for, priced from Prices ($0.99 for an id it doesn't hold).
using System.Collections.Generic;

public static class StoreStandIn
{
    // Set only by tests: purchases then succeed with a local receipt.
    public static bool SimulatePaidForTests;

    // Store price of a product id, as the store would show it ("$0.99").
    public static readonly Dictionary<string, string> Prices = new Dictionary<string, string>();

    internal static string PriceOf(string sku)
    {
        string price;
        return Prices.TryGetValue(sku, out price) ? price : "$0.99";
    }

    internal const string UnpaidError = "Purchase not completed: no payment was made";
}
