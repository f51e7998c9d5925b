/*
 * Drives one booster button's display. Setters for lock, glow and count toggle the child icons and
 * label, and the glow methods resize GlowObject and start or stop its PulseAnimator. Awake caches
 * the UIActionBtn on the same object, so Locked must not be set before Awake runs.
 */
using ClientSDK.Renrevel;
using UnityEngine;

public class BoosterButtonController : MonoBehaviour
{
    UIActionBtn _button;

    public BoosterType BoosterType;
    public PackedSprite CountIcon;
    public SpriteText CountLabel;
    public PackedSprite StatusIcon;
    public GameObject GlowObject;

    public void Awake()
    {
        _button = GetComponent<UIActionBtn>();
    }

    public bool Locked
    {
        set
        {
            // Locked and Count both toggle StatusIcon and CountIcon, so whichever setter runs last
            // decides which icons show.
            _button.controlIsEnabled = !value;
            StatusIcon.gameObject.SetActive(!value);
            CountIcon.gameObject.SetActive(!value);
        }
    }

    public bool Glow
    {
        set 
        { 
            GlowObject.SetActive(value);
            SetGlowScale(1f);
        }
    }

    public void SetGlowScale(float glowScale)
    { 
        GlowObject.transform.localScale = new Vector3(glowScale, glowScale, 1);    
    }

    public void EnablePulseGlow(bool enable) 
    {
        // The pulse starts from scale 0.45; turning it off resets the scale to 1.
        SetGlowScale(.45f);
        PulseAnimator pa = GlowObject.GetComponent<PulseAnimator>();
        
        if (enable)
        {
            pa.PulseDuration = 0.4f;
            pa.ScalePercent = 2.0f;
            pa.InitPulse(Vector3.one);
        }
        else
        {
            pa.End();
            SetGlowScale(1);
        }
    }

    public void StopPulseGlow()
    {
        PulseAnimator pa = GlowObject.GetComponent<PulseAnimator>();
        
        if (pa != null)
        {
            pa.End();
        }
    }

    public int Count
    {
        set 
        {
            CountLabel.Text = value.ToString();
            // Zero shows the status icon in place of the count icon; e.g. 3 shows CountIcon with
            // label "3".
            StatusIcon.gameObject.SetActive(value == 0);
            CountIcon.gameObject.SetActive(value > 0);
        }
    }
}
