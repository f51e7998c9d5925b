/*
 * Holds a quest's star progress as a 0-to-1 fraction. AnimateProgress plays the encased sound and
 * fills the wobblin cage to the given fraction.
 */
using System.Collections;
using UnityEngine;

public class StarProgressGroup : MonoBehaviour {
    public WoblinCage WoblinCage;
    
    private float _totalProgress = 0;

	public void Awake() {
	}

    /// <summary>
    /// Only stores the value, with no visual change; the cage is filled through AnimateProgress.
    /// </summary>
    public void SetProgress(float progress) {
        _totalProgress = progress;
    }

    public float GetProgress() {
        return _totalProgress;
    }

    public IEnumerator AnimateProgress(float progress) {
        yield return StartCoroutine(UpdateWoblinCage(progress));
    }

    private IEnumerator UpdateWoblinCage(float totalProgress) {

        // The sound plays even when there is no cage to fill.
        GlobalAudio.Play("Wobblin_Encased");
        if (WoblinCage != null && WoblinCage.gameObject != null)
        {
            yield return StartCoroutine(WoblinCage.SetPercentComplete(totalProgress, true));
        }
    }
}
