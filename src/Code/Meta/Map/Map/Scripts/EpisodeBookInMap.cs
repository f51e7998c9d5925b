/*
 * Shows an animated book on the map only when the current quest index is 1, and hides the object
 * otherwise.
 */
using UnityEngine;

public class EpisodeBookInMap : BaseScript
{
	public void Start()
	{
		if (Account.Instance.PrivateData.CampaignHistory.CurrentQuestIndex == 1)
			ShowBook();
		else
			this.gameObject.SetActive(false);
	}
	private void ShowBook()
	{
		this.gameObject.SetActive(true);
		this.gameObject.GetComponent<UIStateToggleBtn>().EnableToggleState(false);
		Vector3 finalScale = new Vector3(.3f,.3f,1);
		// Scale starts at zero so the bounce tween grows the book to 0.3; the second tween bobs it
		// 15 units up and down without end.
		this.gameObject.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
		StartCoroutine(iTween.ScaleTo(this.gameObject,
	    	iTween.Hash("scale", finalScale, "time",.75f, "easetype", iTween.EaseType.easeOutBounce)));
		StartCoroutine(iTween.MoveBy(this.gameObject,
	    	iTween.Hash("y", 15, "speed" , 15, "loopType", "pingPong", "easetype", iTween.EaseType.easeInOutSine)));
	}
}
