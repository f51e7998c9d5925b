using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is a handy class for handling basic touch events.  You can instantiate this on any object for starters.
/// </summary>
public class SwipeDetector : MonoBehaviour
{
    /// <summary>
    /// This enum was created for JALRENOR.MapSceneController to identify the source of a block.  Consider Campaign Selection and Campaign Map both initiate network
    /// calls and block the scene while waiting for the response.  Because these two Scenes are in the same back stack in layers, each individual 
    /// SwipeDetector should have one of these keys to identify the source.  As of writing, the MAPS and DIALOGS keys are used to block the respective Scenes.
    /// </summary>
    public enum SwipeBlockKey
    {
        MAPS,
        DIALOGS
    }

    /// <summary>
    /// These enums represent the two swipe directions we currently detect.
    /// </summary>
    public enum SwipeDirection
    {
        Left,
        Right
    }

    /// <summary>
    /// This Dictionary maintains the blocked state for each SwipeBlockKey.  
    /// </summary>
    private static Dictionary<SwipeBlockKey, bool> BlockDictionary = new Dictionary<SwipeBlockKey, bool>();

    /// <summary>
    /// The BlockInput method is the only public method for altering the block state of the SwipeDetector.  The MapSceneController blocks its own
    /// SwipeDetector by default, but the CampaignSelectionSceneController does not.  It is important to block them here because they are on separate
    /// Scenes and Scripts from each other.  There are several examples including blocking swipes while in a Quest animation transitioning
    /// to another Quest or while the Quest Dialog is onscreen.
    /// </summary>
    /// <param name="blockKey"></param>
    /// <param name="block"></param>
    public static void BlockInput(SwipeBlockKey blockKey, bool block)
    {
        BlockDictionary[blockKey] = block;
    }

    /// <summary>
    /// Each SwipeDetector should use this SwipeBlockKey so that they block without affecting each other.
    /// </summary>
    public SwipeBlockKey blockKey;

    /// <summary>
    /// This property allows for other instances of the SwipeDetector to tell whether or not this Scene's SwipeDetector is blocked.
    /// </summary>
    /// <returns></returns>
    public bool IsBlocked()
    {
        if (!BlockDictionary.ContainsKey(blockKey)) 
        {
            // Adds the missing key as unblocked.
            BlockDictionary[blockKey] = false;
        }
        return (BlockDictionary[blockKey]);
    }

    /// <summary>
    /// Public event dispatched when a swipe is detected
    /// </summary>
    public event Action<SwipeDirection> Swipe = (direction) => { };

    /// <summary>
    /// Number of pixels required to trigger swipe
    /// </summary>
    public float SwipeDistance = 50;

    private bool _tracking;
    private Vector3 _startPos;

    public GameObject SwipeGuideArrows;

    /// <summary>
    /// Tracks touch phases
    /// </summary>
    public void Update()
    {
        // Only the first touch is read. Other fingers are ignored.
        if (Input.touchCount == 0) { return; }

        switch (Input.touches[0].phase)
        {
            case TouchPhase.Began:
                HandleDown(Input.touches[0].position);
                break;
            case TouchPhase.Moved:
                HandleMove(Input.touches[0].position);
                break;
            case TouchPhase.Ended:
            case TouchPhase.Canceled:
                HandleUp();
                break;
        }
    }

    /// <summary>
    /// Handles the checking of the down event
    /// </summary>
    /// <param name="pos">Position of mouse/touch</param>
    private void HandleDown(Vector3 pos)
    {
        // A blocked detector does not start tracking. Release is never blocked, so tracking always
        // ends on touch-up.
        if (IsBlocked()) { return; }

        _startPos = pos;
        _tracking = true;
    }

    /// <summary>
    /// Handles the checking of the up event
    /// </summary>
    private void HandleUp()
    {
        _tracking = false;
    }

    /// <summary>
    /// Handles the checking of the move event
    /// </summary>
    /// <param name="pos">Position of mouse/touch</param>
    private void HandleMove(Vector3 pos)
    {
        if (IsBlocked()) { return; }

        // Positive when the finger moved left, which is reported as a Left swipe.
        float deltaX = _startPos.x - pos.x;
        float deltaY = _startPos.y - pos.y;

        // The horizontal movement must exceed SwipeDistance and be larger than the vertical one.
        // For example, x 300→240 with y 100→110 gives 60 > 50, so it is a Left swipe.
        if (_tracking && Mathf.Abs(deltaX) > SwipeDistance && Mathf.Abs(deltaX) > Mathf.Abs(deltaY))
        {
            // Swipe starts with an empty handler, so it can be raised without a null check.
            Swipe((Mathf.Sign(deltaX) > 0) ? SwipeDirection.Left : SwipeDirection.Right);
            // Stops tracking so one press fires at most one swipe.
            _tracking = false;
        }
    }

    /// <summary>
    /// Called when touch/mouse clicked
    /// </summary>
    private void OnMouseDown()
    {
        // Unity sends the mouse callbacks only to objects with a collider.
        HandleDown(Input.mousePosition);
    }

    /// <summary>
    /// Called when mouse button released
    /// </summary>
    private void OnMouseUp()
    {
        HandleUp();
    }

    /// <summary>
    /// Called when mouse moves over object with button down
    /// </summary>
    private void OnMouseOver()
    {
        // OnMouseOver fires every frame while the pointer is over the collider, even with no
        // button held. The _tracking flag keeps a swipe from firing without a press.
        HandleMove(Input.mousePosition);
    }
}
