/*
 * Celebrates a newly unlocked dragon. Configure fills the title and subtitle, spawns the dragon's
 * hatchling familiar and a confetti effect under DragonLocation on the Dialogs layer, and hooks
 * both buttons. The headmaster scales in with a spring tween 0.2 s after opening, and AnimateOut
 * closes straight through OnClick with no transition. Both buttons just close, though
 * OnGreenButtonPressed is virtual and _data protected, so subclasses can act on the input.
 */
using UnityEngine;
using System.Collections;

public class UnlockDragonDialogData 
{
	public string Title;
	public string Subtitle;
	public string DragonId;
	
	public UnlockDragonDialogData(string title, string subtitle, string dragonId)
	{
		this.Title = title;
		this.Subtitle = subtitle;
		this.DragonId = dragonId;
	}
}

public class UnlockDragonDialog : BaseDialog<UnlockDragonDialogData, bool>
{
	private const float X_POS		= 160f;
	
	protected UnlockDragonDialogData _data;
	
	#region Inspector
	public GameObject Headmaster;
	public SpriteText Title;
	public SpriteText Subtitle;
	public Transform DragonLocation;
	public PackedSprite DragonHeadshot;
	public GameObject ConfettiPrefab;
	public UIButton 	GreenButton;
	public SpriteText 	GreenButtonText;
	public UIButton 	CloseButton;
	
	#endregion 

    #region Dialog Interface
	public override void Configure (UnlockDragonDialogData data)
	{
		Debug.Log("Unlock Dragon Dialog, Configure");
		StartCoroutine(ShowHeadmaster());

		_data = data;
		
		Title.Text = data.Title;
		Subtitle.Text = data.Subtitle;
		
		GreenButton.AddInputDelegate(OnGreenButtonPressed);
		CloseButton.AddInputDelegate(OnClosePressed);
		
		
		AnimatedFamiliarManager.Instance.CreateVirtual(DragonConfig.GetDragonFamiliarPrefabPath(data.DragonId, DragonAge.HATCHLING), DragonLocation);
		SceneUtils.SetLayerRecursively(DragonLocation, "Dialogs");
		
		// Setting the parent after spawning at the world origin keeps the confetti's world
		// position at the origin, not at DragonLocation.
		GameObject confetti = (GameObject)  GameObject.Instantiate(ConfettiPrefab, Vector3.zero, Quaternion.identity);
		confetti.transform.parent = DragonLocation;
		SceneUtils.SetLayerRecursively(confetti.transform, "Dialogs");
		
	}


	private IEnumerator ShowHeadmaster()
	{
		yield return new WaitForSeconds(0.2f);
		
		// Zeroing the scale before activation keeps the headmaster from appearing full-size before
		// the tween begins.
		Headmaster.transform.localScale = Vector3.zero;
		Headmaster.SetActive(true);
		StartCoroutine(iTween.ScaleTo(Headmaster, iTween.Hash("scale", new Vector3(1f, 1f, 1f), "islocal", true, "time", 0.35f, 
							  		 						  "easetype", iTween.EaseType.spring)));
	}

	
	public virtual void OnGreenButtonPressed(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			AnimateOut();
		}
	}
	
	private void OnClosePressed(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			AnimateOut();
		}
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
	
	public override void OnDestroy ()
	{
		// Removes the delegates Configure added before the base teardown runs.
		CloseButton.RemoveInputDelegate(OnClosePressed);
		GreenButton.RemoveInputDelegate(OnGreenButtonPressed);
		
		base.OnDestroy ();
	}
	
}
