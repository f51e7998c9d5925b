/*
 * Shows a quest map's title as a short animation: hidden on Awake, then 0.85 s after Show the
 * name, plus the congratulation text when newly unlocked, fades in while a flourish scales up; it
 * holds for 2 s, or 4 s when newly unlocked, then fades and shrinks out and the object destroys
 * itself. Both fades set alpha through FadeMapName.
 */
using UnityEngine;
using System.Collections;

public class MapTitle : MonoBehaviour
{
    public SpriteText MapName;
    public SpriteText CongratsText;
    public GameObject Flourish;

    public void Awake()
    {
        SetActive(false);
    }

    public void Show(string name, bool newlyUnlocked)
    {
        StartCoroutine(ShowCo(name, newlyUnlocked));
    }

    private IEnumerator ShowCo(string name, bool newlyUnlocked)
    {
        MapName.Text = name;
        yield return new WaitForSeconds(0.85f);

        // Alpha is zeroed before the texts are activated, so they don't appear at full opacity
        // before the fade starts.
        ColorUtils.SetAlpha(MapName.renderer.material, 0);
        ColorUtils.SetAlpha(CongratsText.renderer.material, 0);


        MapName.gameObject.SetActive(true);

        if (newlyUnlocked)
        {
            CongratsText.gameObject.SetActive(true);
        }

        float showDuration = newlyUnlocked ? 4.0f : 2.0f;

        StartCoroutine(
            iTween.ValueTo(gameObject, iTween.Hash("name", "FadeInName",
                                                   "from", 0,
                                                   "to", 1,
                                                   "time", .45f,
                                                   "easetype", iTween.EaseType.easeInExpo,
                                                   "onUpdateTarget", gameObject,
                                                   "onCompleteTarget", gameObject,
                                                   "onupdate", "FadeMapName"))
            );

        Flourish.transform.localScale = new Vector3(0f, 0f, 1f);
        Flourish.SetActive(true);
        
        StartCoroutine(
            iTween.ScaleTo(Flourish, iTween.Hash(
                    "name", "ScaleInFlourish",
                    "scale", new Vector3(0.65f, 0.65f, 1f),
                    "delay", .3f,
                    "time", .5f,
                    "easetype", iTween.EaseType.easeOutExpo)));

        yield return new WaitForSeconds(showDuration);

        StartCoroutine(
            iTween.ValueTo(gameObject, iTween.Hash("name", "FadeOutName",
                                                   "from", 1,
                                                   "to", 0,
                                                   "time", .35f,
                                                   "easetype", iTween.EaseType.easeInExpo,
                                                   "onUpdateTarget", gameObject,
                                                   "onCompleteTarget", gameObject,
                                                   "onupdate", "FadeMapName"))
            );


        // The shrink starts 0.35 s in, as the name finishes fading, and Destroy follows it.
        yield return StartCoroutine(
            iTween.ScaleTo(Flourish, iTween.Hash(
             "name", "ScaleOutFlourish",
             "scale", new Vector3(0, 0f, 1f),
             "delay", .35f,
             "time", .5f,
             "easetype", iTween.EaseType.easeOutExpo)));

        Destroy(gameObject);
    }

    private void SetActive(bool active)
    {
        MapName.gameObject.SetActive(active);
        CongratsText.gameObject.SetActive(active);
        Flourish.SetActive(active);
    }

    /// <summary>
    /// Gives the name and congratulation text the same alpha; iTween calls it through the onupdate
    /// name, so renaming it breaks both fades.
    /// </summary>
    private void FadeMapName(float mapNameAlpha)
    {
        ColorUtils.SetAlpha(MapName.renderer.material, mapNameAlpha);
        ColorUtils.SetAlpha(CongratsText.renderer.material, mapNameAlpha);
    }

}
