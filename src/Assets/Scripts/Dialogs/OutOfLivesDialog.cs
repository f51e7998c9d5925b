/*
 * Runs the out-of-lives dialog. Configure picks the Facebook button label and the purchase block's
 * height, and adds a Facebook offer message for players who are neither connected nor in that
 * network. Update redraws the header, the recharge time and the purchase visibility every frame
 * from the account's life count. Buy, Ask and Close each set _result before the dialog closes. Ask
 * may authenticate first and disposes only once connected.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ClientSDK.Renrevel;

public class OutOfLivesDialogInputData
{
	public Account Account;
	/// <summary>
	/// When true, Buy skips its own purchase prompt and only reports BUY.
	/// </summary>
	public bool Managed;
}

public class OutOfLivesDialog : BaseDialog<OutOfLivesDialogInputData, OutOfLivesDialog.Response>
{
	#region Inspector
	public GameObject Facebook;
	public GameObject Purchase;
	public SpriteText TimeText;
	public SpriteText HeaderText;
	public PackedSprite Heart;
	public UIButton AskButton;
	public GameObject LoadingEgg;
	#endregion
	
	#region Private Members
	private Account _account = null;
	private bool 	_managed;
	GameObject _fbOfferMessage;
	#endregion
	
	#region Dialog API
	public override void Configure (OutOfLivesDialogInputData data) 
	{
		
		_account = data.Account;
		_managed = data.Managed;
		
		if(ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK))
		{
			AskButton.spriteText.Text = "Ask";
			Purchase.transform.localPosition = new Vector3(Purchase.transform.localPosition.x, -170, Purchase.transform.localPosition.z);
		}
		else
		{
			AskButton.spriteText.Text = "Connect";
			
			// The null check stops a repeated Configure from adding a second offer message. The
			// purchase block drops to y -310 to make room for it.
			if(!ChaosSocial.Instance.IsInNetworks(ProviderType.FACEBOOK) && _fbOfferMessage == null)
			{
				Purchase.transform.localPosition = new Vector3(Purchase.transform.localPosition.x, -310, Purchase.transform.localPosition.z);
				
				
				GameObject obj = Resources.Load("Prefabs/Offers/FacebookOfferMessage", typeof(GameObject)) as GameObject;
				_fbOfferMessage = (GameObject)Instantiate(obj);
				_fbOfferMessage.transform.parent = this.gameObject.transform;
				_fbOfferMessage.transform.localScale = new Vector3(0.7f,0.7f,1f);
				_fbOfferMessage.transform.localPosition = new Vector3(-419f,-130f,-1);
				_fbOfferMessage.GetComponent<FacebookOfferMessage>().Init();
				_fbOfferMessage.GetComponent<FacebookOfferMessage>().MessageButton.SetInputDelegate(OnOfferPressed);
			}
			else
			{
				Purchase.transform.localPosition = new Vector3(Purchase.transform.localPosition.x, -170, Purchase.transform.localPosition.z);
			}
		}
	}
	
	private void OnOfferPressed(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			Ask();
		}
	}

	public void Buy ()
	{
		if (!_managed)
		{
			ProductPurchaser.PromptPurchase(Product.GetProduct(ProductId.EXTRA_LIVES));
		}
		
		// The result is set and the dialog disposed whether or not a purchase prompt was shown.
		_result = Response.BUY;
		Dispose();
	}
	
	public void Ask ()
	{
		Analytics.TrackClick ("ask_for_lives");
		StartCoroutine(AskCo());
	}
	
	private IEnumerator AskCo()
	{
		if(_fbOfferMessage != null)
		{
			_fbOfferMessage.gameObject.SetActive(false);
		}
		
		if(DragonAcademyController.InternetAvailability == DragonAcademyController.NetworkStatus.OFFLINE)
		{
			AskButton.spriteText.Text = "Not Online";
			// When offline, the label says so and the coroutine stops with _result unchanged and
			// the dialog still open.
			yield break;
		}
		
		if(ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK))
		{
			AskButton.spriteText.Text = "Ask Now";
		}
		else
		{
			AskButton.spriteText.Text = "Connect";
		}
		
		_result = Response.ASK;
		
		if(!ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK))
		{
			// The button is hidden and the loading egg shown while authentication runs, so Ask
			// cannot be tapped again mid-login.
			AskButton.gameObject.SetActive(false);
			LoadingEgg.SetActive(true);
			
			yield return StartCoroutine(DragonAcademyController.Instance.AuthenticateFacebook());
			
			LoadingEgg.SetActive(false);
			AskButton.gameObject.SetActive(true);
		}
	
		
		// Connection is checked again after authentication. If login failed, the dialog stays open
		// with _result already ASK.
		if(ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK))
		{
			FacebookRequests.Instance.SendMoreLivesRequest();
			Dispose();
		}
	}
	
	public void Close ()
	{
		_result = Response.CLOSE;
		OnClick();
	}
	
	public void Update ()
	{
		if (_account != null)
		{
			// Purchase is hidden whenever at least one life remains and is never re-shown here, so
			// it is visible only while lives are zero.
			if (_account.PrivateData.Lives >= PrivatePlayerState.MAX_LIVES)
			{
				HeaderText.Text = "Get More Lives!";
				TimeText.Text = "Full";
				if (Purchase.activeSelf)
					Purchase.SetActive (false);
			}
			else if (_account.PrivateData.Lives > 0)
			{
				if (Purchase.activeSelf)
					Purchase.SetActive (false);
				HeaderText.Text = "Get More Lives!";
				TimeText.Text = _account.PrivateData.LifeRechargeTimeRemainingString;
			}
			else
			{
				HeaderText.Text = "Out Of Lives!";
				TimeText.Text = _account.PrivateData.LifeRechargeTimeRemainingString;
			}
		}
	}
	#endregion

	#region Types
	public enum Response { CLOSE, BUY, ASK }
	#endregion
}
