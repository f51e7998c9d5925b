/*
 * Keeps a list of purchase receipts that still need redeeming, saved in PlayerPrefs as one JSON
 * array under a single key. The list is loaded into a static cache on first use, and every change
 * is written straight back to PlayerPrefs. AddReceipt, RemoveReceipt and MarkAttempt change the
 * cached list. Process, limited to one run per minute, passes a copy of the list to
 * ProductPurchaser.RetryRedemptions along with the success and expired callbacks. Receipts are
 * matched only by their GUID Id.
 */
using System;
using System.Collections.Generic;
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using UnityEngine;

public class PendingReceipts
{
  public const int MAX_ATTEMPTS = 5;
  private const string PENDING_RECEIPT_KEY = "teamChaosPendingReceipts";
  /// <summary>
  /// Starting at DateTime.MinValue means the first Process call always gets past the throttle
  /// check.
  /// </summary>
  private static DateTime LastRetry = DateTime.MinValue;
  private static Double ThrottleMinutes = 1;

  /// <summary>
  /// Stays null until LoadReceipts runs, and nothing in this class sets it back to null afterwards.
  /// </summary>
  private static List<PendingReceipt> _receipts;

  /// <summary>
  /// Returns the number of failed PendingReceipts
  /// </summary>

  public static int Count()
  {
    PendingReceipts.LoadReceipts();
    return _receipts.Count;
  }

  public static void AddReceipt( PendingReceipt receipt )
  {
    PendingReceipts.LoadReceipts();
    _receipts.Add( receipt );
    StoreReceipts();
  }
  
  public static void RemoveReceipt( PendingReceipt receipt )
  {
    PendingReceipts.LoadReceipts();
    // Every entry with the same Id is removed, not just the first one, and PlayerPrefs is
    // rewritten only when something was actually removed.
    int n = _receipts.RemoveAll( delegate( PendingReceipt x ) { return x.Id == receipt.Id; } );
    if( n > 0 )
    {
      StoreReceipts();
    }
  }

  /// <summary>
  /// Reads _receipts without calling LoadReceipts first, so it expects an earlier call to have
  /// loaded the list.
  /// </summary>
  public static void MarkAttempt( PendingReceipt receipt )
  {
    List<PendingReceipt> receipts = new List<PendingReceipt>();
    foreach( var r in _receipts )
    {
      if(r.Id == receipt.Id) receipts.Add(r);
    }
    var array = receipts.ToArray();
    
    if( array.Length > 0 )
    {
      // Only the first entry with a matching Id has its count raised, and the change is saved
      // right away.
      array[0].Attempts++;
      
      StoreReceipts();
    }
  }

  /// <summary>
  /// Processes all pending receipts. Takes in a delegate as a typesafe argument
  /// that will process the given PendingReceipt results
  /// </summary>
  public static void Process( Action<PendingReceipt> successCallback, Action<PendingReceipt> expiredCallback )
  {
    // With ThrottleMinutes = 1, a call 40 seconds after the last run returns at once, while a call
    // 61 seconds after it goes ahead and resets LastRetry.
    if( (DateTime.Now - LastRetry).TotalMinutes < ThrottleMinutes )
    {
      return;
    }

    LastRetry = DateTime.Now;

    if( _receipts == null )
    {
      LoadReceipts();
    }

    if(_receipts.Count > 0)
    {
      // ToArray makes a separate array, so callbacks that add or remove receipts change the list
      // without changing the array being retried.
      ProductPurchaser.RetryRedemptions( _receipts.ToArray(), successCallback, expiredCallback );
    }
  }

  private static void LoadReceipts()
  {
    if(_receipts != null)
    {
      return;
    }
    
    if( PlayerPrefs.HasKey( PENDING_RECEIPT_KEY ) )
    {
      try
      {
        string pending = PlayerPrefs.GetString(PENDING_RECEIPT_KEY);
        _receipts = new List<PendingReceipt>( Json.GetObjectFromJson<PendingReceipt[]>( pending ) );
      }
      catch( Exception ex )
      {
        // If the stored JSON can't be read, the error is logged and the list starts empty, and the
        // next StoreReceipts call overwrites the bad value.
        Logger.LogException( ex );
        _receipts = new List<PendingReceipt>();
      }
    }
    else
    {
      _receipts = new List<PendingReceipt>();
    }
  }

  private static void StoreReceipts()
  {
    if( _receipts == null )
    {
      return;
    }

    string pending = Json.GetJsonString( _receipts.ToArray(), false, true );
    PlayerPrefs.SetString( PENDING_RECEIPT_KEY, pending );
  }
}

public class PendingReceipt
{
  public PendingReceipt() { this.Receipt = string.Empty; this.ProductId = string.Empty; this.StoreType = string.Empty; Id = string.Empty; Attempts = 0; }
  public PendingReceipt(string storeType, string productId, string receipt)
  {
    // A new GUID for every receipt keeps two receipts for the same product and receipt text apart
    // in RemoveReceipt and MarkAttempt.
    this.Id = Guid.NewGuid().ToString();
    this.StoreType = storeType;
    this.ProductId = productId;
    this.Receipt = receipt;
    this.Attempts = 0;
  }
  
  public string Id { get; private set; }
  public string StoreType { get; private set; }
  public string ProductId { get; private set; }
  public string Receipt { get; private set; }
  public int Attempts { get; set; }
}
