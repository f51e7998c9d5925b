/*
 * Lays out one panel per primary objective and pops in the headmaster. With several objectives,
 * panels stack down from y 200 in 400 steps; a single one sits at y 0 and the frame shifts right
 * by 180. The back button is ignored, and AnimateOut hands closing to OnClick.
 */
using UnityEngine;
using System.Collections;

public class ObjectiveGuideDialogData
{
	public Objectives Objectives;
	public float VAlignPercent;
	public bool AnywhereCloses;
	public bool ShowAnywhereText;
	
	public ObjectiveGuideDialogData(Objectives objectives, float vAlignPercent, bool anywhereCloses, bool showAnywhereText = true)
	{
		Objectives = objectives;
		VAlignPercent = vAlignPercent;
		AnywhereCloses = anywhereCloses;
		ShowAnywhereText = showAnywhereText;
	}
}

public class ObjectiveGuideDialog : BaseDialog<ObjectiveGuideDialogData,int>
{
	private const float X_POS = 160.0f;
	
	public GameObject Frame;
	public GameObject Objectives;
	
	public GameObject ObjectivePanelPrefab;
	
	public GameObject Headmaster;
	public SpriteText AnywhereClosesText;
	
	public override void Configure(ObjectiveGuideDialogData data)
	{
		StartCoroutine(ShowHeadmaster());

		// Example: two objectives land at y 200 and -200; three at 200, -200 and -600.
		float y = data.Objectives.PrimaryObjectives.Length > 1 ? 200 : 0;
		foreach (BaseObjective objective in data.Objectives.PrimaryObjectives)
		{
			GameObject ObjectivePanel = (GameObject)Instantiate(ObjectivePanelPrefab);
			ObjectivePanel.transform.parent = transform;
			ObjectivePanelController Panel = ObjectivePanel.GetComponent<ObjectivePanelController>();
			Panel.Configure(objective, 1.5f, true, false);
			// Reparented under Objectives; localPosition is set after this so it is relative to
			// that container.
			Panel.transform.parent = this.Objectives.transform;
			Panel.transform.localPosition = new Vector3(0,y,-1);
			
			y -= 400;
		}
		
		if (data.Objectives.PrimaryObjectives.Length == 1)
		{
			Frame.transform.localPosition += new Vector3(180, 0, 0);
		}
		
		// Show the "ANYWHERE CLOSES" text if it is there.
		if (data.AnywhereCloses && data.ShowAnywhereText)
		{
			this.AnywhereClosesText.gameObject.SetActive(true);
		}
		
		// Runs after the panels are created so they also move onto the Dialogs layer.
		SceneUtils.SetLayerRecursively(this.transform, LayerMask.NameToLayer("Dialogs"));
	}
	
	public override void BackButtonPressed()
	{
		//noop, objectives can be read in quest story dialog after dismissing this
	}
	
	private IEnumerator ShowHeadmaster()
	{
		yield return new WaitForSeconds(0.2f);
		
		// Store our original location and start off hidden.
		Headmaster.transform.localScale = Vector3.zero;
		Headmaster.SetActive(true);
		
		this.StartCoroutine( 
			iTween.ScaleTo(Headmaster,
			               iTween.Hash("scale",     new Vector3(1.0f,1.0f,1.0f),
			                           "islocal",   true,
			                           "time",      0.35f,
			                           "easetype",  iTween.EaseType.spring)));
	}

	public override void AnimateIn()
	{
		// The pop-in sound plays here rather than in ShowHeadmaster, so it sounds when the dialog
		// animates in.
		GlobalAudio.Play("Headmaster_PopIn");
		base.AnimateIn();
	}

	public override void AnimateOut()
	{
		this.OnClick();
	}
}
