/*
 * Shows an error message at 0.75 scale, with the headmaster popping in after 0.2 seconds. An empty
 * message is replaced with a default line whose first word depends on the stored pun setting,
 * which counts as on when unset. OnOK, also used for the back button, adds a life and then loads
 * the scene named in the input data or, if there is none, closes the dialog.
 */
using UnityEngine;

public class ErrorDialog : BaseDialog<ErrorInputData, bool>
{
    public GameObject Headmaster;

    public SpriteText ErrorMessageText;

    private ErrorInputData _data;

    public override void Configure(ErrorInputData data)
    {
        SetScale(0.75f);
        _data = data;
        string message = data.Message;
        if (message == string.Empty)
        {
            bool showPuns = ClientSDK.Utils.LocalStorage.Instance.LoadInt(SettingsDialog.PUN_SETTING_KEY, 1) == 1;
            message = "[#000000]" + (showPuns ? "Eggs-cuse" : "Excuse");
            message += " us, something went wrong.";
        }
        ErrorMessageText.text = message;
        StartCoroutine(ShowHeadmaster());
    }

    private System.Collections.IEnumerator ShowHeadmaster()
    {
        yield return new WaitForSeconds(0.2f);
        Headmaster.transform.localScale = Vector3.zero;
        Headmaster.SetActive(true);
        StartCoroutine(iTween.ScaleTo(Headmaster,
            iTween.Hash(
            "scale", new Vector3(1f, 1f, 1f),
            "islocal", true,
            "time", 0.35f,
            "easetype", iTween.EaseType.spring)));
    }

    public void OnOK()
    {
        // A life is added on every dismissal, whether or not a scene is loaded.
        Account.Instance.PrivateData.AddLife();
        if (!string.IsNullOrEmpty(_data.SceneToLoad))
        {
            SceneTransition.LoadLevel(_data.SceneToLoad, false, false);
        }
        else
        {
            AnimateOut();
        }
    }

    public override void BackButtonPressed()
    {
        OnOK();
    }
}

public class ErrorInputData
{
    public string SceneToLoad;
    public string Message;

    public ErrorInputData(string sceneToLoad, string message = "")
    {
        this.SceneToLoad = sceneToLoad;
        this.Message = message;
    }
}
