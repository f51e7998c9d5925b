/*
 * Shows a guide panel with the headmaster character, an objective module built from the input
 * image and text, and optional skip and tap-anywhere hints. Configure applies the layout from
 * GuideBasicDialogInputData and subscribes to quest events. A MOVE_MAP event closes the dialog
 * when AnywhereCloses is set. Closing goes through AnimateOut, which runs any callback given to
 * SetCloseCallback before OnClick.
 */
using System;
using System.Collections;
using UnityEngine;

public class GuideBasicDialog : BaseDialog<GuideBasicDialogInputData, int> {   

    public GameObject Frame;
    public GameObject Background;
    public GameObject ObjectiveModulePrefab;
    const float X_POS = 160;
    private Action _closeCallback;
    private string _guideCallbackId;

    public SpriteText AnywhereClosesText;

    public UIButton SkipButton;

    public UIButton ClickBlocker;

    private GuideBasicDialogInputData _data;
    public GameObject Headmaster;
    private bool _anywhereCloses;

    public override void Configure(GuideBasicDialogInputData data) {
        SetScale(0.75f);

        _data = data;
        _anywhereCloses = data.AnywhereCloses;
        StartCoroutine(ShowHeadmaster());

        GameObject objModGo = (GameObject)Instantiate(ObjectiveModulePrefab);
        ObjectiveModule objMod = objModGo.GetComponent<ObjectiveModule>();
        
        objMod.Init(data.Image, data.DialogText);
        objMod.SetImageScale(1f);
        objModGo.transform.parent = Frame.transform;
        // X_POS - 355 places the module at x -195 within Frame, at depth -20.
        objModGo.transform.localPosition = new Vector3(X_POS - 355, 0, -20);


        if(data.AnywhereCloses) {   // don't want any blockers
            ClickBlocker.gameObject.SetActive(false);   
        }


        AnywhereClosesText.gameObject.SetActive(data.ShowAnywhereText);

        SkipButton.gameObject.SetActive(data.SkipAvailable);


        // VAlignOffset shifts the whole dialog up or down from its current position.
        this.gameObject.transform.localPosition = new Vector3(this.gameObject.transform.localPosition.x, this.gameObject.transform.localPosition.y + data.VAlignOffset, this.gameObject.transform.localPosition.z);

        Analytics.TrackBoardGuideView(data.DialogId, 0);

        // TallerBg stretches the background vertically by 1.3, then moves the dialog text to y 217
        // and the anywhere hint to y -285 to fill the extra height.
        if(data.TallerBg) {
            this.Background.transform.localScale = new Vector3(
                this.Background.transform.localScale.x,
                this.Background.transform.localScale.y * 1.3f,
                this.Background.transform.localScale.z);

            objMod.DialogText.transform.localPosition = new Vector3(
                objMod.DialogText.transform.localPosition.x,
                217,
                objMod.DialogText.transform.localPosition.z); 

            AnywhereClosesText.gameObject.transform.localPosition = new Vector3(
                AnywhereClosesText.gameObject.transform.localPosition.x,
                -285,
                AnywhereClosesText.gameObject.transform.localPosition.z
                );
        }

        // Removing before adding keeps a single subscription even if Configure runs again on this
        // instance.
        QuestEvent.OnQuestEvent -= HandleQuestEvent;
        
        QuestEvent.OnQuestEvent += HandleQuestEvent;
    }

    /// <summary>
    /// Left empty so the back button does not close the guide.
    /// </summary>
    public override void BackButtonPressed() {
    }
    public void HandleQuestEvent(QuestEvent e) {
        // Unity's overloaded null check is true once the object is destroyed, so an event reaching
        // a destroyed dialog that is still subscribed does nothing.
        if(this != null) {
            if(e.Type == QuestEventType.MOVE_MAP && _data.AnywhereCloses) {
                // Unsubscribes before closing so later events do not reach this dialog.
                QuestEvent.OnQuestEvent -= HandleQuestEvent;
                AnimateOut();
            }
        }
    }


    public void OnSkipPressed() {
        // A skip callback replaces the default close; the dialog stays open unless the callback
        // closes it.
        if(_data.SkipCallback != null) {
            _data.SkipCallback();
        }
        else {
            AnimateOut();
        }
    }

    IEnumerator ShowHeadmaster() {
        yield return new WaitForSeconds(0.4f);
        // Starts at zero scale, then springs to full size over 0.35 seconds, beginning 0.4 seconds
        // after Configure.
        Headmaster.transform.localScale = Vector3.zero;
        Headmaster.SetActive(true);
        StartCoroutine(iTween.ScaleTo(Headmaster, iTween.Hash("scale", new Vector3(1, 1, 1), "islocal", true, "time", 0.35f, "easetype", iTween.EaseType.spring)));
    }

    /// <summary>
    /// Calling with no arguments clears both the callback and the id.
    /// </summary>
    public void SetCloseCallback(Action closeCallback = null, string guideCallbackId = "") {
        _closeCallback = closeCallback;
        _guideCallbackId = guideCallbackId;
    }

    public override void AnimateIn() {
        GlobalAudio.Play("Headmaster_PopIn");
        base.AnimateIn();
    }

    public override void AnimateOut() {
        if(_closeCallback != null) {
            _closeCallback();
        }
        OnClick();
    }

    public bool DoesAnywhereClose() {
        return _anywhereCloses;
    }

    public string GetGuideCallbackId() {
        return _guideCallbackId;
    }
}

/// <summary>
/// Layout and behaviour options read by Configure.
/// </summary>
public class GuideBasicDialogInputData {
    public string DialogText;
    public string Image;
    public float VAlignOffset;
    public bool AnywhereCloses;
    public bool ShowAnywhereText;
    public bool SkipAvailable;
    public Action SkipCallback;
    public bool TallerBg;
    public string DialogId;
    public string LevelId;

    /// <summary>
    /// DialogId and LevelId are not set here, although Configure passes DialogId to Analytics.
    /// </summary>
    public GuideBasicDialogInputData(string dialogText, string image, float vAlignOffset, bool anywhereCloses, bool showAnywhereText, bool skipAvailable = false, Action skipCallback = null, bool tallerBg = false) {
        DialogText = dialogText;
        Image = image;
        VAlignOffset = vAlignOffset;
        AnywhereCloses = anywhereCloses;
        ShowAnywhereText = showAnywhereText;

        SkipAvailable = skipAvailable;
        SkipCallback = skipCallback;

        TallerBg = tallerBg;
    }

}
