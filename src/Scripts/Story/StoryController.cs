/*
 * Runs a camera tour over a single picture. Awake fits the orthographic camera to the sprite's
 * width at the current aspect and places the next button near the bottom. Run marks the story as
 * viewed, limits dialog input to the Dialogs layer and lowers the music. It then moves the camera
 * to each story point in array order, plays that point's audio and waits its delay. Both the end
 * of the tour and Skip set music back to full volume, reset the dialog input mask and load
 * "Quests".
 */
using UnityEngine;
using System.Collections;
using Random = System.Random;
using IDictionary = System.Collections.IDictionary;
using System.Collections.Generic;

/// <summary>
/// Target is in the picture's coordinates, and an empty Audio plays nothing. Delay is the number of
/// seconds to wait after arriving, and Zoom sets the camera depth.
/// </summary>
public class StoryPoint
{
	public Vector2 Target;
	public string Audio;
	public float Delay;
	public float Zoom;

	public StoryPoint(Vector2 target, string audio, float delay, float zoom) {
		Target = target;
		Audio = audio;
		Delay = delay;
		Zoom = zoom;
	}
}

public class StoryController : BaseScript {
	/// <summary>
	/// Visited in array order; each point sets where the camera goes next.
	/// </summary>
	StoryPoint[] _storyPoints = {
		new StoryPoint(new Vector2(-575, 180), "Dragon_Baby_VO_Hatch", 0.3f, 2.5f),
		new StoryPoint(new Vector2(-575, 30), "Dragon_Baby_VO_Hatch", 0.3f, 2.5f),
		new StoryPoint(new Vector2(-575, -150), "Dragon_Baby_VO_Hatch", 0.3f, 2.5f),
		new StoryPoint(new Vector2(-210, 200), "Dragon_Baby_VO_Hatch", 0.3f, 2.5f),

		new StoryPoint(new Vector2(-280, 0), string.Empty, 0.3f, 5),
		new StoryPoint(new Vector2(-110, 0), "Egg_Wiggle", 0.3f, 5),

		new StoryPoint(new Vector2(-180, -200), "Dragon_Baby_VO_Happy", 0.3f, 2.5f),

		new StoryPoint(new Vector2(195, 125), string.Empty, 0.3f, 2.5f),
		new StoryPoint(new Vector2(195, -125), "Dragon_Baby_VO_Sad", 0.3f, 2.5f),

		new StoryPoint(new Vector2(500, 250), string.Empty, 0.3f, 5),
		new StoryPoint(new Vector2(690, 240), string.Empty, 0.3f, 5),
		new StoryPoint(new Vector2(580, -50), string.Empty, 0.3f, 2.5f),
	};

	public void Awake()
	{
		Sprite sprite = GetComponentInChildren<Sprite>();
		float imageWidth = sprite.width;
		// The screen height is derived from the sprite width; for example, a 2048-wide sprite at
		// 16:9 gives 1152, an orthographic size of 576, and the button at y = -576 + 400 = -176.
		float screenHeight = imageWidth / Camera.main.aspect;

		UIActionBtn nextBtn = GetComponentInChildren<UIActionBtn>();
		nextBtn.transform.position = new Vector3(0, -screenHeight / 2 + 400, nextBtn.transform.position.z);
		Camera.main.orthographicSize = screenHeight / 2.0f;
	}

	// Handle music stuff.
	public void Start()
	{
		StartCoroutine(Run());
	}

	public IEnumerator Run()
	{
		// Music stays at 0.1 during the tour; both exits then set it to 1.0, not to its earlier
		// value.
		GlobalAudio.Instance.MusicVolume = 0.1f;
		yield return null;

		if (Account.Instance != null && Account.Instance.PrivateData != null) {
			Account.Instance.PrivateData.HasViewedStory = true;
		}
		Account.SaveLocal(false);

		DialogManager.SetUIInputLayerMask(1 << LayerMask.NameToLayer("Dialogs"));

		yield return new WaitForSeconds(0.5f);

		foreach(var storyPoint in _storyPoints)
		{
			Vector2 target = storyPoint.Target;
			// Camera z is 1700 + 100 × Zoom, so a zoom of 2.5 gives 1950 and a zoom of 5 gives
			// 2000.
			Vector3 pos = new Vector3(target.x, target.y, 1700 + 100 * storyPoint.Zoom);

			Hashtable args = iTween.Hash(	"position", pos,
			"time", 2.0f,
			"easetype", iTween.EaseType.easeInOutSine.ToString());

			// The point's audio and delay start only after this yield resumes.
			yield return StartAndWaitFor(iTween.MoveTo(Camera.main.gameObject, args));

			if (!string.IsNullOrEmpty(storyPoint.Audio)) {
				GlobalAudio.Play(storyPoint.Audio);
			}
			yield return new WaitForSeconds(storyPoint.Delay);
		}

		GlobalAudio.Instance.MusicVolume = 1.0f;
		Continue();
	}

	public void Skip()
	{
		GlobalAudio.Instance.MusicVolume = 1.0f;
		Continue ();
	}

	void Continue()
	{
		DialogManager.ResetUIInputLayerMask();
		SceneTransition.LoadLevel("Quests", false, false);
	}
}
