/*
 * Builds an objectives dialog with two modules from the same prefab, one per text and image pair.
 * Each module is created, initialised, parented to Frame and placed at a fixed local position, top
 * at y 217 and bottom at y -200. A coroutine plays the pop-in sound, waits 0.2 seconds, then
 * springs the headmaster from zero scale to full size.
 */
using UnityEngine;
using System.Collections;

public class ObjectiveComboDialogData
{
    public string TopDialogText;
    public string TopImage;
    public string BottomDialogText;
    public string BottomImage;
    public float  VAlignPercent;
    public bool   AnywhereCloses;
	public bool   ShowAnywhereText;

    /// <summary>
    /// showAnywhereText defaults to true, so callers only pass it to hide the hint.
    /// </summary>
    public ObjectiveComboDialogData(string topDialogText, string bottomDialogText, string topImage, string bottomImage, float vAlignPercent, bool anywhereCloses, bool showAnywhereText = true)
    {
        this.TopDialogText    = topDialogText;
        this.BottomDialogText = bottomDialogText;
        this.TopImage         = topImage;
        this.BottomImage      = bottomImage;
        this.VAlignPercent    = vAlignPercent;
        this.AnywhereCloses   = anywhereCloses;
		this.ShowAnywhereText = showAnywhereText;
    }
}

public class ObjectiveComboDialog : BaseDialog<ObjectiveComboDialogData, int>
{
    private const float X_POS = 160.0f;

    public GameObject Frame;
    public GameObject ObjectiveModulePrefab;

	public SpriteText AnywhereClosesText;

    public GameObject Headmaster;

    public override void Configure(ObjectiveComboDialogData data)
    {
		StartCoroutine(ShowHeadmaster());

		GameObject ObjectiveModuleTop = (GameObject)Instantiate(ObjectiveModulePrefab);
        ObjectiveModule ModuleTop = ObjectiveModuleTop.GetComponent<ObjectiveModule>();
        ModuleTop.Init(data.TopImage, data.TopDialogText);
        // Parenting comes before localPosition so the position is relative to Frame.
        ObjectiveModuleTop.transform.parent = this.Frame.transform;
        ObjectiveModuleTop.transform.localPosition = new Vector3(-195.0f, 217.0f,-20.0f);

        GameObject ObjectiveModuleBottom = (GameObject)Instantiate(ObjectiveModulePrefab);
        ObjectiveModule ModuleBottom = ObjectiveModuleBottom.GetComponent<ObjectiveModule>();
        ModuleBottom.Init(data.BottomImage, data.BottomDialogText);
        ObjectiveModuleBottom.transform.parent = this.Frame.transform;
        ObjectiveModuleBottom.transform.localPosition = new Vector3(-195.0f, -200.0f,-20.0f);

		// Show the anywhere closes text if we should
		if (data.AnywhereCloses && data.ShowAnywhereText)
		{
			this.AnywhereClosesText.gameObject.SetActive(true);
		}
    }

	private IEnumerator ShowHeadmaster()
	{
		// Plays at once, before the 0.2 second delay, so the sound leads the visual pop.
		GlobalAudio.Play("Headmaster_PopIn");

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
}
