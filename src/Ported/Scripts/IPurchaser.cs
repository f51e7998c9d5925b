/*
 * Callbacks for in-app purchase outcomes: store success, verification, redemption failure, errors
 * and cancellation.
 */
using UnityEngine;
using System.Net;
using ClientSDK.Renrevel;

public interface IPurchaser {

	/// <summary>
	/// Receives the verify-purchase response together with its HTTP status.
	/// </summary>
	void PurchaseSuccess (string productId, ApplicationClient<ServerMessage,Account,FriendData>.Responses.VerifyPurchaseResponse response, HttpStatusCode statusCode);
	void RedeemFailed (string productId, string receipt, HttpStatusCode statusCode);
	void StoreSuccess (string productId);
	void IapFailed (string productId, string error);
	void IapCancelled (string productId, string error);
}
