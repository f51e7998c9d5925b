/*
 * Plays a story made of page prefabs, one after another. Each page is instantiated under this
 * object, scaled to the screen, played in, played out and destroyed before the next one starts.
 * While the pages run, sound effects play at 0.75 volume; the earlier volume is restored on
 * completion or on skip, and both paths mark the story as viewed and load "Quests". The skip
 * button appears after 2.5 seconds.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;


public class StoryBoard : MonoBehaviour
{
    public enum StorySynchonization
    {
        Serial,
        Parallel
    }

    public GameObject[] PagePrefabs;
    public string Music;
    public string SceneToLoad;
	public UIButton SkipButton;
	private float? prevFxVolume;

	
    public System.Collections.IEnumerator Start()
    {

		Analytics.TrackAppReady();
		Account.Instance.PrivateData.HasViewedStory = true;
		Account.SaveLocal(false);
		
		ShowSkipArrow();
		
        // Scales pages by the screen aspect relative to 4:3 (0.75); for example, a 16:9 screen
        // gives 1.778 / 0.75 ≈ 2.37.
        Vector3 scale = Vector3.one * ((float)Screen.width / Screen.height) / .75f;
        GlobalAudio.PlayMusic(Music);

        yield return new WaitForSeconds(1);

        float prevVolume = GlobalAudio.Instance.SoundFxVolume;
        // Kept for OnSkip, so a skip can restore the volume; it is null whenever there is nothing
        // to restore.
        prevFxVolume = prevVolume;
        GlobalAudio.Instance.SoundFxVolume = .75f;
        foreach (GameObject prefab in PagePrefabs)
        {
            StoryPage page = ObjUtils.Instantiate<StoryPage>(prefab, transform);
            page.transform.localScale = scale;

            page.Init();

            yield return StartCoroutine(page.PlayIn());

            yield return StartCoroutine(page.PlayOut());

            Destroy(page.gameObject);
        }
        GlobalAudio.Instance.SoundFxVolume = prevVolume;
        prevFxVolume = null;
		
		Account.Instance.PrivateData.HasViewedStory = true;
		Account.SaveLocal(false);
		
		GoToNextScene();
    }


	void ShowSkipArrow()
	{
		StartCoroutine("InitSkipArrow");
	}
	
	IEnumerator InitSkipArrow()
	{
		yield return new WaitForSeconds(2.5f);
		SkipButton.gameObject.SetActive(true);
	}
	
	public void OnSkip()
	{
		Analytics.TrackClick("skip_story");
		// Stops this Start coroutine and the skip-arrow timer, so the page loop never reaches its
		// own volume restore or scene change.
		StopAllCoroutines();
		if (prevFxVolume.HasValue)
			GlobalAudio.Instance.SoundFxVolume = prevFxVolume.Value;
		SkipButton.gameObject.SetActive(false);
		
		GoToNextScene();
	}
	
	public void GoToNextScene()
	{		
		SceneTransition.LoadLevel("Quests", false, false);
	}
}
