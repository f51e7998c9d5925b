/*
 * Shows a small stack of pooled friend pictures for a milestone that fans out into a row on tap
 * and collapses again. Init gathers friends linked to the milestone that have facebook data,
 * leaving out the current account, and hides the object if none remain. InitPositions builds the
 * pictures, HandleCollapsePics stacks them diagonally, and HandleExpandPics spreads them, fires
 * FB_PICS_PRESSED and schedules a collapse after three seconds. Quest events collapse an expanded
 * view or rebuild it after a map move. Tweens carry names so StopTweens can cancel them.
 */
using UnityEngine;
using System.Collections;

public class POIFacebookPics : MonoBehaviour 
{
	public GameObject POIFBPicPrefab;
	public GameObject PicFrameTrail;
	public GameObject FacebookIcon;
	public UIButton ExpandButton;

	public const float OVER_DEPTH = -10f;
	public const float NORMAL_DEPTH = -5f;

	private const float EXPAND_DURATION = 0.35f;
	private const float COLLAPSE_DURATION = 0.2f;
	private const float EXPAND_SCALE = 1.8f;

	/// <summary>
	/// Starts true; HandleQuestEvent ignores events whenever this is false.
	/// </summary>
	private bool _isExpanded = true;
	private System.Collections.Generic.List<GameObject> _pics;
	/// <summary>
	/// Static, so the cap that Init sets is shared by every instance.
	/// </summary>
	private static int PIC_MAX = 4;
	private bool _onlyDistantFriends;
	private float _collapseDuration;

	private System.Collections.Generic.List<Account> _fbFriends;
	
	public void Init(Milestone milestone)
	{
		PIC_MAX = _onlyDistantFriends ? 3 : 4;
		_fbFriends = new System.Collections.Generic.List<Account>();
		if (ChaosSocial.Instance.Friends != null)
		{
			Account[] friends = ChaosSocial.Instance.GetFriendsByMilestone(milestone);
			foreach(var friend in friends)
			{
				// Don't want it to show our picture
				if (friend.Id == Account.Instance.Id)
				{
					continue;
				}

				if (friend.FriendData.ContainsKey("facebook"))
				{
					var fd = friend.FriendData["facebook"];
					_fbFriends.Add(friend);
				}
			}
		}
		
		var fbFriendCnt = _fbFriends.Count;
		if(fbFriendCnt == 0)
		{
			gameObject.SetActive(false);
			Cleanup();
			return;
		}
		
		gameObject.SetActive(true);
		InitPositions();
		ExpandButton.SetInputDelegate(ExpandPics);
		// Init always ends collapsed, with a one-second tween instead of COLLAPSE_DURATION.
		CollapsePics(1.0f);
	}
	
	public void OnEnable()
	{
		ExpandButton.SetInputDelegate(ExpandPics);
		// Removing before adding keeps a repeated OnEnable from subscribing the handler twice.
		QuestEvent.OnQuestEvent -= HandleQuestEvent;
		QuestEvent.OnQuestEvent += HandleQuestEvent;
	}
	
	public void OnDisable()
	{
		// Disabling runs the same teardown as destruction, and OnEnable restores the delegate and
		// listener.
		OnDestroy();
	}
	
	public void HandleQuestEvent(QuestEvent e)
	{
		// Another milestone or picture press collapses an expanded view; a map move stops the
		// tweens and rebuilds the stack in its start positions.
		if (this != null && this.gameObject.activeSelf && this._isExpanded)
		{
			switch(e.Type)
			{
				case QuestEventType.MILESTONE_PRESSED:
				case QuestEventType.FB_PICS_PRESSED:
					this.Cleanup();
					CollapsePics(COLLAPSE_DURATION);
					break;
				
				case QuestEventType.MOVE_MAP:
					StopTweens();
					InitPositions();
					break;
				
				default:
					break;
			}
		}
	}
	
	private void StopTweens()
	{
		iTween.StopByName("ScaleDownPic");
		iTween.StopByName("ScaleUpPic");
		iTween.StopByName("PicsPosition");
		if (_pics != null && _pics.Count > 0)
		{
			var fbFriendIter = 0;
			foreach(var pic in _pics)
			{
				// Per-picture position tweens are named by index, matching the names used when
				// collapsing and expanding.
				iTween.StopByName("StackPicPosition" + fbFriendIter);
				iTween.StopByName("ExpandPicPosition" + fbFriendIter);
				fbFriendIter++;
			}
		}
	}

	private void InitPositions()
	{
		var pool = ObjectPool.GetInstance("Quests");

		// Return old pics to the pool
		if (_pics != null)
		{
			foreach(var pic in _pics)
			{
				pool.ReturnToPool(pic);
			}
		}

		var fbFriendCnt = _fbFriends.Count;
		_pics = new System.Collections.Generic.List<GameObject>();

		this.PicFrameTrail.transform.rotation = Quaternion.Euler(new Vector3(0, 0, _onlyDistantFriends ? 90 : -90));

		float incrX = 25;
		float xPos = 0;
		float yPos = 0;
		// At most PIC_MAX pictures are built. Each sits 25 up and right of the previous one and 10
		// further in z, so index 2 lands at (50, 50, 0).
		for (int i=0; i < fbFriendCnt && i < PIC_MAX; i++)
		{
			GameObject newObj = pool.Instantiate(POIFBPicPrefab.name, transform);
			newObj.transform.localPosition = new Vector3(xPos,yPos,-20+i*10);
			newObj.transform.localScale = Vector3.one;
			newObj.GetComponent<POIFacebookPic>().Init(_fbFriends[i], 0, "Default");
			_pics.Add(newObj);
		
			xPos += incrX;
			yPos += incrX;

			if (i==0)
			{
				// The trail's z is fixed at -28, below the first picture's -20.
				this.PicFrameTrail.transform.localPosition = new Vector3(this.PicFrameTrail.transform.localPosition.x,this.PicFrameTrail.transform.localPosition.y,-28);
			}
		}
	}

	private void CollapsePics(float duration = 0.1f)
	{
		_collapseDuration = duration;
		if (this.gameObject.activeSelf)
		{
			StopTweens();

			// The collapse itself runs 0.1 s after the tweens stop; _collapseDuration carries the
			// duration to it.
			Invoke("HandleCollapsePics", 0.1f);
		}
	}

	private void HandleCollapsePics()
	{
		_isExpanded = false;
		float incrX = 25;
		float xPos = 0;
		float yPos = 0;
		int i = 0;
		foreach (var pic in _pics) 
		{
			pic.transform.localPosition = new Vector3(pic.transform.localPosition.x, pic.transform.localPosition.y, -20+i*10);
			// The z scale copies this object's, while x and y tween back to the 25-unit diagonal
			// stack.
			StartCoroutine(iTween.ScaleTo (pic, iTween.Hash ("name", "ScaleDownPic", "islocal", true, "scale", new Vector3 (1, 1, gameObject.transform.localScale.z), "time", _collapseDuration, "easetype", iTween.EaseType.easeOutExpo)));
			StartCoroutine(iTween.MoveTo (pic, iTween.Hash ("name", "StackPicPosition" + i, "islocal", true, "x", xPos, "y", yPos, "time", _collapseDuration, "easetype", iTween.EaseType.easeOutExpo)));
			pic.GetComponent<POIFacebookPic>().PlayerName.SetActive(false);
			
			xPos += incrX;
			yPos += incrX;

			if (i==0)
			{
				this.PicFrameTrail.transform.localPosition = new Vector3(this.PicFrameTrail.transform.localPosition.x,this.PicFrameTrail.transform.localPosition.y,-28);
			}
			++i;
		}
		StartCoroutine(iTween.MoveTo (gameObject, iTween.Hash ("name", "PicsPosition", "islocal", true, "x", 0, "time", _collapseDuration, "easetype", iTween.EaseType.easeOutExpo)));
		this.FacebookIcon.SetActive(true);
		this.PicFrameTrail.SetActive(true);

		// Drops back to NORMAL_DEPTH from the OVER_DEPTH used while expanded.
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, NORMAL_DEPTH);
		
		ExpandButton.gameObject.SetActive(true);
	}
	
	private void ExpandPics(ref POINTER_INFO ptr)
	{
		// Only taps on an active object expand; as with collapsing, the work waits 0.1 s after the
		// tweens stop.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && this.gameObject.activeSelf)
		{
			StopTweens();

			Invoke("HandleExpandPics", 0.1f);
		}
	}

	private void HandleExpandPics()
	{
		// Rebuilding first makes every expansion start from fresh stacked positions.
		this.InitPositions();
		
		QuestEvent.FireEvent(
			new QuestEvent(
				QuestEventType.FB_PICS_PRESSED,
				null,
				null,
				null
				)
			);
		
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, OVER_DEPTH);
		
		ExpandButton.gameObject.SetActive(false);
		this.PicFrameTrail.SetActive(false);
		this.FacebookIcon.SetActive(false);
		
		// Expanded pictures spread 350 apart in x and rise 40 each; with _onlyDistantFriends every
		// x shifts left by 200.
		float incrX = 350;
		float xPos = 0;
		float yPos = 0;
		int i = 0;
		foreach (var pic in _pics) 
		{
			StartCoroutine(iTween.ScaleTo (pic, iTween.Hash ("name", "ScaleUpPic", "islocal", true, "scale", new Vector3 (EXPAND_SCALE, EXPAND_SCALE, gameObject.transform.localScale.z), "time", EXPAND_DURATION, "easetype", iTween.EaseType.easeOutExpo)));
			StartCoroutine(iTween.MoveTo (pic, iTween.Hash ("name", "ExpandPicPosition" + i, "islocal", true, "x", xPos - (_onlyDistantFriends ? 200 : 0), "y", yPos, "time", EXPAND_DURATION, "easetype", iTween.EaseType.easeOutExpo)));
			xPos += incrX;
			yPos += 40;
			++i;
		}
		// This uses integer arithmetic; with 4 pictures, -(240)/2 + 30 gives -90.
		float xResetPos = -(_pics.Count*60)/2 + 30;
		StartCoroutine(iTween.MoveTo (gameObject, iTween.Hash ("name", "PicsPosition", "islocal", true, "x", xResetPos, "time", EXPAND_DURATION, "easetype", iTween.EaseType.easeOutExpo)));
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);
		_isExpanded = true;
		// After 3 s it collapses if still active, unless Cleanup's StopAllCoroutines cancels it
		// first.
		StartCoroutine("DelayCollapse");
	}
	
	IEnumerator DelayCollapse()
	{
		yield return new WaitForSeconds(3.0f);
		if (this.gameObject.activeSelf)
			CollapsePics(COLLAPSE_DURATION);
	}
	
	private void Cleanup()
	{
		// Stops every coroutine on this object, including a pending DelayCollapse, and then all
		// the named tweens.
		StopAllCoroutines();
		StopTweens();
	}

	public void OnDestroy()
	{
		ExpandButton.RemoveInputDelegate(ExpandPics);
		QuestEvent.OnQuestEvent -= HandleQuestEvent;
		Cleanup();
	}
}
