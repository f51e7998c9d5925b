/*
 * Map marker for one campaign milestone. Load sets its color state, its level number and its
 * earned stars, and adds a child friend-pictures object when a social connection or the admin flag
 * allows it. Lock state, set through SetLocked or AnimateUnlock, hides the number and stars and
 * blocks taps. A tap on an unlocked marker fires a MILESTONE_PRESSED quest event. The star
 * coroutines animate newly earned stars and pulse the ones still missing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ClientSDK.Renrevel;


public class MilestonePOI : POI
{
	/// <summary>
	/// Local y offsets for the friend-pictures child: centered when shown alone, and lower beneath
	/// the marker when it is locked or unlocked.
	/// </summary>
	private const float JUST_FBPICS_Y = 0f;
	private const float LOCKED_FBPICS_Y = -45f;
	private const float UNLOCKED_FBPICS_Y = -65f;
	
    public UIStateToggleBtn POIMarker;
    public SpriteText LevelNumText;
    public SpriteRoot[] Stars;
    public GameObject StarContainer;
    public GameObject SleepyZPrefab;
    public GameObject FacebookPicsPrefab;
    
    public int MaxEggJumpDelay = 8;
    public int MaxZDelay = 9;

    /// <summary>
    /// Created by the first Load that qualifies and reused on later loads; after that only Init
    /// runs again.
    /// </summary>
    private GameObject _facebookPics;
	
	public UIButton Button;
	
    public Milestone Milestone;
    public Quest Quest;
    
    /// <summary>
    /// Read by OnTap and set only through SetLocked.
    /// </summary>
    private bool _locked;

    public void Load(Milestone milestone, int color, int stars, bool showFBPIcsOnly = false)
    {
        POIMarker.gameObject.SetActive(true);
        POIMarker.SetToggleState(color.ToString());
        LevelNumText.Text = milestone.CampaignLevelNumber.ToString();

        bool isFacebookConnected = ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK);
        if (isFacebookConnected || AdminFlags.IsSet("adminFlagFakeFacebookFriends")) {
            if (_facebookPics == null) {
                _facebookPics = (GameObject) Instantiate(FacebookPicsPrefab);
                _facebookPics.transform.parent = gameObject.transform;
                _facebookPics.transform.localScale = new Vector3(0.15f, 0.15f, 1f);
                _facebookPics.transform.localPosition = new Vector3(0f, UNLOCKED_FBPICS_Y, -5f);
            }
            
            _facebookPics.GetComponent<POIFacebookPics>().Init(milestone);
        }

        // Stars show as a prefix count: with stars = 2 and three sprites, indexes 0 and 1 are
        // active and index 2 is hidden.
        for (int i = 0; i < Stars.Length; i++)
        {
            Stars[i].gameObject.SetActive(i < stars);
        }
    }
	
	public void RemoveFBPics() {
		if (_facebookPics != null) {
			_facebookPics.SetActive(false);
			Destroy(_facebookPics);
		}
	}
	
	/// <summary>
	/// index must be within Stars. The star's alpha fades from 0 to 1 while its scale shrinks from
	/// 5 to 1, and the coroutine ends after the scale tween.
	/// </summary>
	public IEnumerator EarnStar(int index) {
		SpriteRoot star = Stars[index];
		// make sure the POI wax seal is in front of the black area
		star.transform.Translate(0, 0, -10);
		
		star.gameObject.SetActive(true);
        star.renderer.material.color = new Color(.5f, .5f, .5f, 0);
        StartCoroutine(iTween.ColorTo(star.gameObject, new Hashtable { {"color", new Color(.5f, .5f, .5f, 1f) }, {"time", .2f}}));

        // Stars at index 0 and 1 use Map_Star0, and index 2 or higher uses Map_Star2.
        GlobalAudio.Play("Map_Star" + ((index < 2) ? "0" : "2"));
        star.transform.localScale = Vector3.one * 5;
        yield return StartCoroutine(iTween.ScaleTo(star.gameObject, new Hashtable { {"scale", Vector3.one }, {"time", .3f}, {"easetype", iTween.EaseType.easeInQuad} }));
		
		// Undoes the earlier -10 z shift so the star returns to its resting depth.
		star.transform.Translate(0, 0, 10);
    }

    public override IEnumerator AnimateUnlock()
    {
		SetLocked(false);
		GlobalAudio.Play("POI_Entry");
        yield return StartCoroutine(iTween.PunchScale(gameObject, Vector3.one * 1.5f, 1f));
    }

    public void PositionFBPics(bool isPOILocked) {
        float y = isPOILocked ? LOCKED_FBPICS_Y : UNLOCKED_FBPICS_Y;    
        if (_facebookPics != null) {
            _facebookPics.transform.localPosition = new Vector3(0f, y, -5f);
        }
    }

    public void ShowFBPicsOnly() {
		// show only FBPics and reward buy, no POI
		SetLocked(true);
        if (_facebookPics != null) {
            _facebookPics.GetComponent<POIFacebookPics>().PicFrameTrail.SetActive(false);
            _facebookPics.transform.localPosition = new Vector3(0f, JUST_FBPICS_Y, -5f);
        }
        POIMarker.gameObject.SetActive (false);
    }
	
	public void SetLocked(bool locked) {
		_locked = locked;
		LevelNumText.gameObject.SetActive(!locked);
		POIMarker.controlIsEnabled = !locked;
		
		StarContainer.SetActive(!locked);
	}
	
    /// <summary>
    /// Grows the star from zero to scale 2, shrinks it back, waits 0.6 seconds and then starts
    /// itself again, so it repeats until the object's coroutines stop.
    /// </summary>
    private IEnumerator PulseStar(GameObject star) {
        Vector3 origStarScale = new Vector3(2f, 2f, 1f);
        Vector3 smallerScale = new Vector3(0f, 0f, 1f);
        
        star.transform.localScale = smallerScale;
        star.SetActive(true);
        yield return  StartCoroutine(iTween.ScaleTo(star, iTween.Hash("scale", origStarScale, "time", .6f, "delay", 0, "easetype", iTween.EaseType.easeOutSine)));
        yield return StartCoroutine(iTween.ScaleTo(star, iTween.Hash("scale", smallerScale, "time", 1.0f, "easetype", iTween.EaseType.easeInSine)));
        yield return new WaitForSeconds(.6f);
        
        StartCoroutine(PulseStar(star));
    }

    public void ShowStarsLeft()
    {
        for (int i = 0; i < Stars.Length; i++)
        {
            GameObject star = Stars[i].gameObject;
            // Only stars that are not yet active, meaning not earned, get the pulse.
            if (!star.activeSelf)
            {
                StartCoroutine(PulseStar(star));
            }
        }
    }

    public override void OnTap()
    {
		if (_locked)
			return;
		
        QuestEvent.FireEvent(new QuestEvent(QuestEventType.MILESTONE_PRESSED, Quest, Milestone, new Dictionary<string, string>()));
    }
}
