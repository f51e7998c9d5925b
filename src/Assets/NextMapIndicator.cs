/*
 * Animates a signpost and its shadow whenever the object starts. Both are placed with the shadow
 * offset below and to the left of the sign, shrunk to 1% size, then popped up with a spring ease
 * after half a second, the shadow to 1.4 times full size. The sign then sways without end by
 * rotating to 14 degrees on z and sliding 29 units left, each in a ping-pong loop. Every tween is
 * named so StopSignTweens can halt them by name, both before the new ones start and when the
 * object is destroyed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EventInfo = System.Tuple<System.Collections.Generic.Dictionary<string, object>, System.Array>;

public class NextMapIndicator : BaseScript
{
    /// <summary>
    /// Seconds for one leg of the sway rotation and slide.
    /// </summary>
    private static float SignSwaySpeed = 2f;
    private static float SignSwayDelay;
    
    #region Prefab Fields
    public GameObject Signpost;
    public GameObject SignpostShadow;
    #endregion

    #region Unity Methods
    public void Start()
    {
        // Stops earlier tweens with the same names before new ones start.
        StopSignTweens();

        Signpost.SetActive(false);
        SignpostShadow.SetActive(false);
        ColorUtils.SetAlpha(SignpostShadow.renderer.material, 0.65f);
        
        // The sign is put at z -2 and the shadow at z -1, keeping the two on separate depth
        // layers.
        Signpost.transform.localPosition = new Vector3(Signpost.transform.localPosition.x, Signpost.transform.localPosition.y, -2f);
        Vector3 signpostPos = Signpost.transform.localPosition;
        // For example, a sign at (100, 300) places its shadow at (60, 175, -1).
        Vector3 shadowPos = new Vector3(signpostPos.x - 40, signpostPos.y - 125, -1f);
        SignpostShadow.transform.localPosition = shadowPos;
        Signpost.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
        // Near-zero scale makes the pop-in tweens start from almost invisible.
        Signpost.transform.localScale = new Vector3(0.01f, 0.01f, 1);
        SignpostShadow.transform.localScale = new Vector3(0.01f, 0.01f, 1);
        Signpost.SetActive(true);
        SignpostShadow.SetActive(true);
        StartCoroutine(iTween.ScaleTo(Signpost, iTween.Hash("name", "PopSign", "scale", new Vector3(1f, 1f, 1f), "time", 0.35f, "delay", 0.5f, "easetype", iTween.EaseType.spring)));
        StartCoroutine(iTween.ScaleTo(SignpostShadow, iTween.Hash("name", "PopShadow", "scale", new Vector3(1.4f, 1.4f, 1f), "time", 0.35f, "delay", 0.5f, "easetype", iTween.EaseType.spring)));
        StartCoroutine(iTween.RotateTo(Signpost, iTween.Hash("name", "RotateSign", "z", 14, "time", SignSwaySpeed, "delay", SignSwayDelay, "loopType", "pingPong", "easetype", iTween.EaseType.easeInOutSine)));
        // Slide is in local space: a sign at x 100 swings between 100 and 71.
        StartCoroutine(iTween.MoveTo(Signpost, iTween.Hash("name", "MoveSign", "x", signpostPos.x - 29, "islocal", true, "time", SignSwaySpeed, "delay", SignSwayDelay, "loopType", "pingPong", "easetype", iTween.EaseType.easeInOutSine)));
    }

    public void OnDestroy()
    {
        StopSignTweens();
    }
    #endregion

    #region Private Methods
    private void StopSignTweens()
    {
        iTween.StopByName("PopSign");
        iTween.StopByName("PopShadow");
        iTween.StopByName("RotateSign");
        iTween.StopByName("MoveSign");
        iTween.StopByName("MoveShadow");
    }
    #endregion
}
