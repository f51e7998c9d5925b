/*
 * Records each purchase as a store and product pair in a growing list, and answers whether any
 * purchase exists.
 */
using System.Collections.Generic;
using JsonFx.Json;

/// <summary>
/// The products the player has bought, and in which store.
/// </summary>
public class PurchaseLog {
    public PurchaseLog() {
        Purchases = new List<PurchaseRecord>();
    }

    public List<PurchaseRecord> Purchases { get; set; }

    /// <summary>
    /// Derived from the list, so it is left out of the JSON.
    /// </summary>
    [JsonIgnore]
    public bool HasPurchased {
        get { return Purchases.Count > 0; }
    }

    /// <summary>
    /// Repeat purchases of one product add separate records.
    /// </summary>
    public void AddPurchase(IAPInterface.AppStore store, ProductId productId) {
        Purchases.Add(new PurchaseRecord { Store = store, ProductId = productId });
    }
}

public class PurchaseRecord {
    public IAPInterface.AppStore Store { get; set; }
    public ProductId ProductId { get; set; }
}
