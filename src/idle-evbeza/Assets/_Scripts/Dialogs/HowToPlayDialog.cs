/*
 * Pauses the given game and walks the player through three example pages, each a picture with a
 * caption, then unpauses on destroy. Configure fills parallel picture and caption lists and shows
 * the first page. Each Next tap hides the current page and shows the following one, and a tap on
 * the last page closes the dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class HowToPlayDialog : BaseDialog<HowToPlayInputData, int> {

    protected HowToPlayInputData _data;

	public SpriteText TitleText;
    public SpriteText SubtitleText;

    public GameObject Headmaster;

    public GameObject HowToMatch3;
    public GameObject HowToCombinations;
    public GameObject HowToSpecialEggs;

	private List<GameObject> _examplePics;
	private List<string> _exampleDescriptions;
	/// <summary>
	/// A value of -1 means no page is shown yet; AdvanceExamples hides a page only when the index
	/// is at least 0.
	/// </summary>
	private int _currentExampleIndex;

    public UIButton NextButton;
    public UIButton CloseButton;

    public override void Configure(HowToPlayInputData data) {
        _data = data;
        if(_data.Game != null) {
            _data.Game.SetGamePaused(true);
        }

        StartCoroutine(ShowHeadmaster());

        NextButton.AddInputDelegate(OnNextPressed);
        CloseButton.AddInputDelegate(OnClosePressed);

		_currentExampleIndex = -1;

		_examplePics = new List<GameObject>();
		_exampleDescriptions = new List<string>();

		// Pictures and captions share an index, so they must be added in pairs.
		_examplePics.Add(HowToMatch3);
		_exampleDescriptions.Add("Swipe any Rune horizontally or vertically to match 3 runes in a row.");

		_examplePics.Add(HowToCombinations);
		_exampleDescriptions.Add("Match 4, 5, or make an L-shape pattern to create special eggs!");

		_examplePics.Add(HowToSpecialEggs);
		_exampleDescriptions.Add("Discover different multipliers by combining special Egg types for greater effects!");

		// Moves the index from -1 to 0, showing the first page.
		AdvanceExamples();
    }

    private IEnumerator ShowHeadmaster() {
        yield return new WaitForSeconds(0.2f);
        Headmaster.transform.localScale = Vector3.zero;
        Headmaster.SetActive(true);
        StartCoroutine(iTween.ScaleTo(Headmaster, iTween.Hash("scale", new Vector3(1, 1, 1), "islocal", true, "time", 0.35f, "easetype", iTween.EaseType.spring)));
    }


	private void AdvanceExamples() {
		if(_currentExampleIndex > -1) {
			HideExample(_currentExampleIndex);
		}
		_currentExampleIndex++;
		ShowExample(_currentExampleIndex);
	}

	private void HideExample(int exampleIndex) {
		SubtitleText.Text = string.Empty;
		GameObject examplePic = _examplePics[exampleIndex];
		examplePic.SetActive(false);
	}

	private void ShowExample(int exampleIndex) {
		GameObject examplePic = _examplePics[exampleIndex];
		examplePic.SetActive(true);

		SubtitleText.Text = _exampleDescriptions[exampleIndex];

	}
	
	public virtual void OnClosePressed(ref POINTER_INFO ptr) {
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			AnimateOut();
		}
	}

    private void OnNextPressed(ref POINTER_INFO ptr) {
        if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			// With three pages, a tap at index 2 closes the dialog instead of advancing past the
			// end of the lists.
			if(_currentExampleIndex == _examplePics.Count - 1) {
	            AnimateOut();   
			}
			else {
				AdvanceExamples();
			}
        }
    }

    public override void AnimateIn() {
        GlobalAudio.Play("Headmaster_PopIn");
        base.AnimateIn();
    }

    public override void AnimateOut() {
        OnClick();
    }

    /// <summary>
    /// Undoes the pause from Configure; when Game is null, pausing was skipped as well.
    /// </summary>
    public override void OnDestroy() {
        if(_data.Game != null) {
            _data.Game.SetGamePaused(false);
        }

        NextButton.RemoveInputDelegate(OnNextPressed);
        CloseButton.RemoveInputDelegate(OnClosePressed);
    }
}

/// <summary>
/// Carries the controller to pause while the dialog is open.
/// </summary>
public class HowToPlayInputData {
    public GameController Game;

    public HowToPlayInputData(GameController game) {
        Game = game;
    }
}
