/*
 * Animates a progress bar toward a target fraction. While the value fills, the bar is tinted light
 * and scaled up, then it settles back to grey at normal size. Fill steps reach the bar through
 * iTween calling SetProgress by name.
 */
using System.Collections;
using UnityEngine;

public class StarProgress : MonoBehaviour {
    public UIProgressBar Progress;
    public float FillSpeed = 1.0f;

    public IEnumerator AnimateProgress(float progress) {
        // Targets outside 0 to 1 are clamped; for example, 1.3 fills to 1.
        progress = Mathf.Clamp01(progress);
        StartCoroutine(iTween.ColorTo(Progress.gameObject,
            new Hashtable {
                {"name", "Highlight"},
                {"color", new Color(.75f, .75f, .75f, 1f)},
                {"time", FillSpeed}
            }));

        StartCoroutine(iTween.ScaleBy(Progress.gameObject, new Hashtable() {
            {"name", "Scale"},
            {"amount", Vector3.one * 1.5f},
            {"time", FillSpeed},
            {"easetype", iTween.EaseType.linear}
        }));

        // With "speed" instead of "time", the fill duration grows with the distance from the
        // current value to the target. Each step calls SetProgress by its name, so renaming it
        // breaks the fill.
        yield return StartCoroutine(iTween.ValueTo(gameObject, new Hashtable() {
            {"from", Progress.Value},
            {"to", progress},
            {"speed", FillSpeed},
            {"easetype", iTween.EaseType.linear},
            {"onupdatetarget", gameObject},
            {"onupdate", "SetProgress"},
        }));

        // The named highlight and scale tweens are stopped before the settle tweens start, so the
        // two sets do not fight over the bar.
        iTween.StopByName(Progress.gameObject, "Highlight");
        iTween.StopByName(Progress.gameObject, "Scale");

        StartCoroutine(iTween.ColorTo(Progress.gameObject,
            new Hashtable {
                {"name", "Highlight"},
                {"color", Color.grey},
                {"time", FillSpeed * .5f},
                {"easetype", iTween.EaseType.easeInOutSine}
            }));

        StartCoroutine(iTween.ScaleTo(Progress.gameObject, Vector3.one, FillSpeed * .5f));
    }

    public void SetProgress(float progress) {
        Progress.Value = progress;
    }
}
