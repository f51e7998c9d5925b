/*
 * Animates the moves counter and a wobblin character that pops out on a spring. StampMovesCounter
 * slams the counter in from five times its size; when the stamp finishes, iTween calls
 * OnCountStamped, which starts an endless pulse. ShowWobblin and HideWobblin toggle a shared flag
 * and start coroutines. Each coroutine first stops every named wobblin tween, so animations left
 * by the other one stop. Seasonal bats or eels are created hidden in Start and are attached to the
 * wobblin when it shows in a matching campaign.
 */
using System.Collections;
using UnityEngine;

public class MovesCounterController : MonoBehaviour
{    
    public GameObject CounterContainer;
    public GameObject CounterLabel;
    public GameObject CounterValue;

    /// <summary>
    /// Makes ShowWobblin and HideWobblin ignore calls that ask for the state already in effect.
    /// </summary>
    private bool _isWobblinShowing = false;

    public GameObject MovesOpenDoors;
    public GameObject WobblinSpringHolder;
    public GameObject WobblinOnSpring;
    private GameObject _wobblinOnSpring;

    /// <summary>
    /// When true, HandleShowWobblin skips its automatic hide after the 4.4 s wait, so the wobblin
    /// stays until HideWobblin is called.
    /// </summary>
    private bool _cantStopWontStop = false;

    /// <summary>
    /// Set to false, it turns both ShowWobblin and HideWobblin into no-ops.
    /// </summary>
    private static bool MOVES_WOBBLIN_ENABLED = true;

    private PulseAnimator _pulse;

    /// <summary>
    /// Only stored and returned for callers; none of the animations here read it.
    /// </summary>
    private int _currentMovesCount = 0;
    private Vector3 _origPosition;
    /// <summary>
    /// The resting position of the counter. StopTweens and PulseMoves snap back to it, and the
    /// stamp slides to it.
    /// </summary>
    private Vector3 _startingPosition;

    /// <summary>
    /// These four baselines are captured in Start, before any animation offsets them, so every
    /// later offset is relative to the placed positions.
    /// </summary>
    private Vector3 _originalWobblinPosition;
    private Vector3 _originalWobblinHolderPos;
    private Vector3 _originalLabelScale;
    private Vector3 _originalLabelPosition;

    //For halloween
    public GameObject BatPrefab = null;
    GameObject _bat1 = null;
    GameObject _bat2 = null;
    GameObject _bat3 = null;

    //For Aquarium
    public GameObject EelPrefab = null;
    GameObject _eel1 = null;
    GameObject _eel2 = null;
    GameObject _eel3 = null;
    
    /// <summary>
    /// Horizontal offset the stamp starts from before sliding to rest; Start sets it to -46.
    /// </summary>
    float _xOffset = 0f;
    
    public void Start()
    {
        // Forces z to -5 while keeping x and y; since _startingPosition is read after this, every
        // reset to it also lands at z -5.
        CounterContainer.transform.localPosition = new Vector3(CounterContainer.transform.localPosition.x, CounterContainer.transform.localPosition.y, -5);        
        _startingPosition = CounterContainer.transform.localPosition;        
        _xOffset = -46f;
        
        _originalWobblinHolderPos = WobblinSpringHolder.transform.localPosition;
        _originalWobblinPosition = WobblinOnSpring.transform.localPosition;        
        _originalLabelScale = CounterLabel.transform.localScale;
        _originalLabelPosition = CounterLabel.transform.localPosition;

        MovesOpenDoors.SetActive(false);
        WobblinOnSpring.SetActive(false);

        // Both bat and eel prefabs are instantiated whatever the campaign, so both must be
        // assigned; Unity's Instantiate fails on a null original.
        _bat1 = (GameObject)Instantiate(BatPrefab);
        _bat1.SetActive(false);
        _bat2 = (GameObject)Instantiate(BatPrefab);
        _bat2.SetActive(false);
        _bat3 = (GameObject)Instantiate(BatPrefab);
        _bat3.SetActive(false);

        _eel1 = (GameObject)Instantiate(EelPrefab);
        _eel1.SetActive(false);
        _eel2 = (GameObject)Instantiate(EelPrefab);
        _eel2.SetActive(false);
        _eel3 = (GameObject)Instantiate(EelPrefab);
        _eel3.SetActive(false);
    }

    public void SetCurrentCount(int movesCount)
    {
        _currentMovesCount = movesCount;
    }

    public int GetCurrentCount()
    {
        return _currentMovesCount;
    }

    /// <summary>
    /// Stops the pulse and the stamp scale, then puts the container back at scale 1 in its resting
    /// position.
    /// </summary>
    public void StopTweens()
    {
        iTween.StopByName("PulseValue");
        iTween.StopByName("StampInMoves");

        CounterContainer.transform.localScale = Vector3.one;
        CounterContainer.transform.localPosition = _startingPosition;
    }
        
    public void PulseMoves()
    {
        iTween.StopByName("StampInMovesTranslate");
        iTween.StopByName("PulseValue");

        // Resetting first makes the pulse grow from scale 1 at rest, not from wherever a stopped
        // tween left the container.
        CounterContainer.transform.localScale = Vector3.one;        
        CounterContainer.transform.localPosition = _startingPosition;
        
        // pingPong makes the scale swing from 1 to 1.3 over 0.8 s and back, repeating until
        // PulseValue is stopped by name.
        StartCoroutine(iTween.ScaleTo(CounterContainer, iTween.Hash("name", "PulseValue", "scale", new Vector3(1.3f, 1.3f, CounterContainer.transform.localScale.z),  "delay", 0f, "time", .8f, "loopType", "pingPong", "easetype", iTween.EaseType.easeInSine)));
    }

    /// <summary>
    /// With the default 0.45 s, the counter starts at scale 5 and 46 units left of rest, then
    /// shrinks to 1 and slides back together; when it finishes, the pulse begins.
    /// </summary>
    public void StampMovesCounter(float stampTime = 0.45f)
    {
        // Stopping all three named tweens first lets a stamp restart cleanly in the middle of an
        // earlier stamp or pulse.
        iTween.StopByName("PulseValue");
        iTween.StopByName("StampInMoves");
        iTween.StopByName("StampInMovesTranslate");
        CounterContainer.transform.localScale = new Vector3(5f, 5f, 1);
        CounterContainer.transform.localPosition = _startingPosition + new Vector3(_xOffset, 0, 0);

        // iTween sends oncomplete as a message by method name to onCompleteTarget, so
        // OnCountStamped must keep its name for the pulse to follow the stamp.
        StartCoroutine(iTween.ScaleTo(CounterContainer, iTween.Hash("name", "StampInMoves", "scale", new Vector3(1f, 1f, CounterContainer.transform.localScale.z),
                                                            "time", stampTime,
                                                            "onCompleteTarget", gameObject, "oncomplete", "OnCountStamped", "easetype", iTween.EaseType.easeOutSine)));

        StartCoroutine(iTween.MoveTo(CounterContainer, iTween.Hash("name", "StampInMovesTranslate", "position", _startingPosition, "islocal", true, "time", stampTime,  "easetype", iTween.EaseType.easeOutSine)));        
    }

    void OnCountStamped()
    {
        PulseMoves();
    }

    /// <summary>
    /// With the default false, the wobblin hides itself 4.4 s after showing; with true, it stays
    /// until HideWobblin is called.
    /// </summary>
    public void ShowWobblin(bool cantStopWontStop = false)
    {
        if( MOVES_WOBBLIN_ENABLED && !_isWobblinShowing)
        { 
            _isWobblinShowing = true;
            _cantStopWontStop = cantStopWontStop;
            
            GlobalAudio.Play("Wobblin_Noise");
            // StopCoroutine with a string only stops coroutines started with that same string,
            // which is why HandleShowWobblin is started by name.
            StopCoroutine("HandleShowWobblin");
            StartCoroutine("HandleShowWobblin");
            
            // The campaign id picks the seasonal extra; with no campaign, or any other id, the
            // wobblin shows alone.
            if(QuestController.CurrentCampaign != null)
            {
                if(QuestController.CurrentCampaign.Id == "halloween")
                {
                    ReleaseTheBats();
                }
                else if(QuestController.CurrentCampaign.Id == "aqua")
                {
                    ReleaseTheEels();
                }
            }
        }
    }
    
    void ReleaseTheBats()
    {
        // Setting parent keeps the world transform, so the local position and scale are set after
        // parenting to place each bat relative to the wobblin.
        _bat1.transform.parent = WobblinOnSpring.transform;
        _bat1.SetActive(true);
        _bat1.transform.localPosition = Vector3.zero;
        _bat1.transform.localScale = new Vector3(1,1,1);
        // Each bat flies linearly for 2 s to a distant local point, in three different directions.
        StartCoroutine(iTween.MoveTo(_bat1.gameObject, iTween.Hash("x", -3000, "y", -500, "islocal", true, "time", 2f, "easetype", iTween.EaseType.linear)));

        _bat2.transform.parent = WobblinOnSpring.transform;
        _bat2.SetActive(true);
        _bat2.transform.localPosition = new Vector3(2, 2, 1);
        _bat2.transform.localScale = Vector3.one;
        StartCoroutine(iTween.MoveTo(_bat2.gameObject, iTween.Hash("x", 1500, "y", 1000, "islocal", true, "time", 2f, "easetype", iTween.EaseType.linear)));

        _bat3.transform.parent = WobblinOnSpring.transform;
        _bat3.SetActive(true);
        _bat3.transform.localPosition = new Vector3(2, 2, 1);
        _bat3.transform.localScale = Vector3.one;
        StartCoroutine(iTween.MoveTo(_bat3, iTween.Hash("x", 3000, "y", -300, "islocal", true, "time", 2f, "easetype", iTween.EaseType.linear)));

        // Invoke calls HideBats by name after 2 s, matching the flight time.
        Invoke("HideBats", 2f);
    }

    void HideBats()
    {
        _bat1.SetActive(false);
        _bat2.SetActive(false);
        _bat3.SetActive(false);
    }

    void ReleaseTheEels()
    {
        _eel1.transform.parent = WobblinOnSpring.transform;
        _eel1.SetActive(true);
        _eel1.transform.localPosition = Vector3.one;
        _eel1.transform.localScale = new Vector3(.75f, .75f, 1);
        _eel1.transform.rotation = Quaternion.Euler(new Vector3(0, 0, -20));
        StartCoroutine(iTween.MoveTo(_eel1, iTween.Hash("x", -7000, "y", -500, "islocal", true, "time", 3.85f, "easetype", iTween.EaseType.linear)));

        _eel2.transform.parent = WobblinOnSpring.transform;
        _eel2.SetActive(true);
        _eel2.transform.localPosition = Vector3.one;
        // The negative x scale mirrors this eel horizontally, and its rotation is 60 degrees
        // against the others' -20.
        _eel2.transform.localScale = new Vector3(- .75f, .75f, 1);
        _eel2.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 20 + 40));
        StartCoroutine(iTween.MoveTo(_eel2.gameObject, iTween.Hash("x", 1500, "y", 1100, "islocal", true, "time", 2.85f, "easetype", iTween.EaseType.linear)));

        _eel3.transform.parent = WobblinOnSpring.transform;
        _eel3.transform.localPosition = Vector3.one;
        _eel3.transform.localScale = new Vector3(- .75f, .75f, 1);
        _eel3.transform.rotation = Quaternion.Euler(new Vector3(0, 0, -20));
        _eel3.SetActive(true);
        StartCoroutine(iTween.MoveTo(_eel3.gameObject, iTween.Hash("x", 7000, "y", -300, "islocal", true, "time", 3.85f, "easetype", iTween.EaseType.linear)));

        // HideEels runs after 2 s, before the 2.85 s and 3.85 s moves end, so the eels are hidden
        // while still moving.
        Invoke("HideEels", 2f);
    }

    void HideEels()
    {
        _eel1.SetActive(false);
        _eel2.SetActive(false);
        _eel3.SetActive(false);
    }
    
    /// <summary>
    /// Clears the flag before starting the hide coroutine.
    /// </summary>
    public void HideWobblin()
    {
        if(MOVES_WOBBLIN_ENABLED && _isWobblinShowing)
        {
            _isWobblinShowing = false;
            StopCoroutine("HandleHideWobblin");
            StartCoroutine("HandleHideWobblin");
        }
    }
    
    /// <summary>
    /// Runs for about 0.35 s. First the holder shrinks to zero and the wobblin drops 85 units over
    /// 0.15 s. After 0.1 s both are deactivated, after another 0.1 s the doors close, and after
    /// 0.15 s the label returns and eases down to its original size.
    /// </summary>
    public IEnumerator HandleHideWobblin()
    {
        _cantStopWontStop = false;
        
        ClearWobblinTweens();        
        
        StartCoroutine(iTween.ScaleTo(WobblinSpringHolder, iTween.Hash("name", "ScaleDownWobblin", "scale", Vector3.zero, "islocal", true, "time", .15f, "easetype", iTween.EaseType.linear)));
        StartCoroutine(iTween.MoveTo(WobblinOnSpring, iTween.Hash("name", "WobblinExitY", "y", _originalWobblinPosition.y - 85f, "islocal", true, "time", .15f, "easetype", iTween.EaseType.linear)));
        yield return new WaitForSeconds(0.1f);
        
        WobblinOnSpring.SetActive(false);
        WobblinSpringHolder.SetActive(false);
        yield return new WaitForSeconds(0.1f);

        MovesOpenDoors.SetActive(false);
        yield return new WaitForSeconds(0.15f);
                
        // The label restarts at 1.6 scale in its original position, undoing the MovesXY offset,
        // and then eases down for a small pop.
        CounterLabel.transform.localScale = new Vector3(1.6f, 1.6f, 1.0f);
        CounterLabel.transform.localPosition = _originalLabelPosition;
        CounterLabel.gameObject.SetActive(true);
        StartCoroutine(iTween.ScaleTo(CounterLabel.gameObject, iTween.Hash("name", "ScaleMovesDown", "scale", _originalLabelScale, "time", .25f, "easetype", iTween.EaseType.easeOutExpo)));
    }
    
    /// <summary>
    /// Moves the label up 500 and left 80 while it grows to double size, and opens the doors. It
    /// then springs the holder in from zero scale and starts looping tweens for rotation, sway, bob
    /// and squash, and waits before hiding.
    /// </summary>
    IEnumerator HandleShowWobblin()
    {
        ClearWobblinTweens();
    
        StartCoroutine(iTween.ScaleTo(CounterLabel.gameObject, iTween.Hash("name", "ScaleMovesUp", "scale", new Vector3(2, 2, 1f), "time", .25f, "easetype", iTween.EaseType.linear)));
        StartCoroutine(iTween.MoveTo(CounterLabel.gameObject, iTween.Hash("name", "MovesXY", 
                                                                          "x", _originalLabelPosition.x - 80f, 
                                                                          "y", _originalLabelPosition.y+500f, 
                                                                          "islocal", true, 
                                                                          "time", .25f, 
                                                                          "easetype", iTween.EaseType.linear)));
                  
        MovesOpenDoors.SetActive(true);
        
        WobblinOnSpring.transform.rotation = Quaternion.Euler(new Vector3(0, 0, -25));            
        WobblinOnSpring.transform.localScale = new Vector3(.6f, .6f, 1);
        // Starting 15 units below the origin, PingPongPositionY then bobs the wobblin between
        // there and its original y every 0.15 s.
        WobblinOnSpring.transform.localPosition = new Vector3(_originalWobblinPosition.x, _originalWobblinPosition.y - 15, _originalWobblinPosition.z);
        WobblinOnSpring.SetActive(true);        
            
        WobblinSpringHolder.transform.localScale = Vector3.zero;
        // The holder starts 12 units right of its origin, and PingPongPositionX swings it to 12
        // units left, a 24-unit sway.
        WobblinSpringHolder.transform.localPosition = new Vector3(_originalWobblinHolderPos.x + 12, _originalWobblinHolderPos.y, _originalWobblinHolderPos.z);
        WobblinSpringHolder.SetActive(true);        
        StartCoroutine(iTween.ScaleTo(WobblinSpringHolder, iTween.Hash("name", "ScaleWobblinHolder", "scale", new Vector3(.85f, .85f, 1), "islocal", true, "time", .15f, "easetype", iTween.EaseType.spring)));
        // The wobblin starts at -25 degrees, so the loop rocks it between -25 and 20 degrees, one
        // second each way.
        StartCoroutine(iTween.RotateTo(WobblinOnSpring, iTween.Hash("name", "RotateWobblin", "z", 20, "time", 1f, "delay", .2f, "loopType", "pingPong", "easetype", iTween.EaseType.easeInOutSine)));
        StartCoroutine(iTween.MoveTo(WobblinSpringHolder, iTween.Hash("name", "PingPongPositionX", "x", _originalWobblinHolderPos.x - 12, "islocal", true, "time", 1f, "delay", .2f, "loopType", "pingPong", "easetype", iTween.EaseType.linear)));
        StartCoroutine(iTween.MoveTo(WobblinOnSpring, iTween.Hash("name", "PingPongPositionY", "y", _originalWobblinPosition.y, "islocal", true, "time", .15f, "loopType", "pingPong", "easetype", iTween.EaseType.linear)));
        StartCoroutine(iTween.ScaleTo(WobblinOnSpring, iTween.Hash("name", "PingPongScale", "y", .75f, "time", .15f, "loopType", "pingPong", "delay", 0, "easetype", iTween.EaseType.easeInOutSine)));

        yield return new WaitForSeconds(4.4f);

        // HideWobblin checks the flag again, so if a hide already ran during the wait, nothing
        // happens.
        if(!_cantStopWontStop)
        {
            HideWobblin();
        }
    }

    /// <summary>
    /// Lists every tween name used by the show and hide coroutines; a new named wobblin tween must
    /// be added here, or it keeps running across a switch.
    /// </summary>
    void ClearWobblinTweens()
    {
        iTween.StopByName("ScaleMovesUp");
        iTween.StopByName("ScaleMovesDown");
        iTween.StopByName("MovesXY");

        iTween.StopByName("ScaleWobblinHolder");
        iTween.StopByName("ScaleDownWobblin");
        iTween.StopByName("WobblinExitY");
        iTween.StopByName("PingPongScale");
        iTween.StopByName("PingPongPositionX");
        iTween.StopByName("PingPongPositionY");        
        iTween.StopByName("RotateWobblin");
    }
}
