/*
 * Shows the loss screen for bombs, moves or time. Configure sets the title and icon from the loss
 * reason and hooks both buttons. When a bonus product is offered, it swaps in a bonus panel with
 * that product's icon and quantity. The headmaster pops in after a short delay with a spring scale
 * tween, in place of the usual transitions. Each button sets the Response and closes through
 * OnClick, and OnDestroy unhooks the delegates Configure added.
 */
using UnityEngine;
using System.Collections;

public class OutOfMovesDialogData
{
	public LossCondition Reason;
	public ProductId Bonus;
	public int Score;
	public float VAlignPercent;
	
	/// <summary>
	/// Bonus defaults to NONE, which keeps the no-bonus panel showing.
	/// </summary>
	public OutOfMovesDialogData(LossCondition lossCondition, int score, float vAlignPercent, ProductId bonus = ProductId.NONE)
	{
		this.Reason = lossCondition;
		this.Score = score;
		this.VAlignPercent = vAlignPercent;
		this.Bonus = bonus;
	}
}

public class OutOfMovesDialog : BaseDialog<OutOfMovesDialogData, OutOfMovesDialog.Response>
{
	private const float X_POS = 160f;
	public const string NO_MOVES_PREFAB_PATH = "Prefabs/Dialogs/OutOfMovesImages/";
	
	#region Inspector
	public GameObject Frame;
	public GameObject Headmaster;
	public SpriteText Title;
	public UIButton PlayOnButton;
	public UIButton EndGameButton;
	
	public GameObject NoBonusContainer;
	public GameObject BonusContainer;
	public GameObject ProductIconContainer;
	public SpriteText BonusText;
	
	public GameObject ProductIconPrefab;
	public UIStateToggleBtn IconToggle;
	
	#endregion
	
	#region Types
	public enum Response { PLAY_ON, END_GAME }
	#endregion

	#region Dialog Interface
	public override void Configure (OutOfMovesDialogData data)
	{
		StartCoroutine(ShowHeadmaster());
			
		string title = string.Empty;
		
		// Any other loss reason leaves the title empty.
		switch(data.Reason)
		{
			case LossCondition.bombs:
				title = "A bomb exploded!";
				break;
			case LossCondition.moves:
				title = "You ran out of moves!";
				break;
			case LossCondition.time:
				title = "You ran out of time!";
				break;
		}

		this.Title.Text = title;
		// The icon state is chosen by the enum member's name, so LossCondition.time selects state
		// "time".
		IconToggle.SetToggleState(System.Enum.GetName(typeof(LossCondition), data.Reason));
		IconToggle.EnableToggleState(false);
		
		PlayOnButton.Data = data;
		PlayOnButton.AddInputDelegate(OnPlayOnPressed);
		
		EndGameButton.Data = data;
		EndGameButton.AddInputDelegate(OnEndGamePressed);
		
		if (data.Bonus != ProductId.NONE)
		{
			NoBonusContainer.SetActive(false);
			BonusContainer.SetActive(true);
			
			GameObject go = (GameObject) Instantiate(ProductIconPrefab);
			UIStateToggleBtn pis = go.GetComponent<UIStateToggleBtn>();
			if(pis != null)
			{
				// The product icon state is the bonus id's numeric enum value as text, so an
				// underlying value of 3 selects state "3".
				pis.SetToggleState(((int)data.Bonus).ToString());
				pis.EnableToggleState(false);
			}
			go.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
			go.transform.parent = ProductIconContainer.transform;
			go.transform.localPosition = Vector3.zero;
			SceneUtils.SetLayerRecursively(go.transform, "Dialogs");
			
			Product product = Product.GetProduct(data.Bonus);
			
			// Quantity falls back to 1 for an unknown product, and only quantities above 1 get a
			// prefix: 5 gives "x5 For Free!", 1 gives " For Free!".
			int quantity = product != null ? product.Quantity : 1;
			string text = quantity > 1 ? "x" + quantity.ToString() : string.Empty;
			text += " For Free!";
			BonusText.Text = text;
		}
	}
	
	private IEnumerator ShowHeadmaster()
	{
		yield return new WaitForSeconds(0.2f);
		
		// Scale is zeroed before activation so the headmaster never shows at full size before the
		// tween starts.
		Headmaster.transform.localScale = Vector3.zero;
		Headmaster.SetActive(true);
		StartCoroutine(iTween.ScaleTo(Headmaster, iTween.Hash("scale", new Vector3(1f, 1f, 1f), "islocal", true, "time", 0.35f, 
							  		 						  "easetype", iTween.EaseType.spring)));
	}
	
	public override void AnimateIn ()
	{
		base.AnimateIn();
	}
	
	public override void AnimateOut ()
	{
		// Disable transitions in / out since they're covered by Headmaster animations
		OnClick();
	}
	
	#endregion
	
	#region Interaction
	
	private void OnPlayOnPressed(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			this._result = Response.PLAY_ON;
			OnClick();
		}
	}	
	
	private void OnEndGamePressed(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			this._result = Response.END_GAME;
			// End Game goes through AnimateOut, which here also just calls OnClick, so both
			// buttons close the same way.
			this.AnimateOut();
		}
	}
	#endregion
	
	#region Lifetime
	public override void OnDestroy ()
	{
		PlayOnButton.RemoveInputDelegate(OnPlayOnPressed);
		EndGameButton.RemoveInputDelegate(OnEndGamePressed);
		
		base.OnDestroy ();
	}
	#endregion
}
