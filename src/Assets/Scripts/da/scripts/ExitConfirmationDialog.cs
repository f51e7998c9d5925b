/*
 * Confirms leaving a game. Configure pauses the given GameController, and cancelling, which the
 * back button also does, unpauses it and closes the dialog. Exiting loads a menu scene without
 * unpausing first, and the headmaster pops in after 0.2 seconds.
 */
using UnityEngine;

public class ExitConfirmationDialog : BaseDialog<ExitConfirmationInputData, bool>
{
    public GameObject Headmaster;

    private ExitConfirmationInputData _data;

    public override void Configure(ExitConfirmationInputData data)
    {
        _data = data;
        data.Game.SetGamePaused(true);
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

    public void OnCancel()
    {
        _data.Game.SetGamePaused(false);
        AnimateOut();
    }

    public void OnExit()
    {
        // Editor mode returns to Home; every other mode returns to Quests.
        if (DragonAcademyController.Mode == DragonAcademyController.ConfigMode.EDITOR)
        {
            SceneTransition.LoadLevel("Home");
        }
        else
        {
            SceneTransition.LoadLevel("Quests");
        }
    }

    public override void BackButtonPressed()
    {
        OnCancel();
    }
}

public class ExitConfirmationInputData
{
    public GameController Game;
    public ExitConfirmationInputData(GameController game)
    {
        this.Game = game;
    }
}
