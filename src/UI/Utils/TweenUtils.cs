/*
 * Wraps iTween.ScaleTo with typed scale, time and easing arguments, building the hashtable it
 * expects. The oncomplete entry is added only when a callback is given.
 */
using System;
using System.Collections;
using UnityEngine;

public class TweenUtils : MonoBehaviour
{
	public static void ScaleTo(GameObject obj, Vector3 scale, float time, iTween.EaseType easing, Action<object> onComplete = null)
	{
		Hashtable h = new Hashtable()
		{
			{"scale", scale},
			{"time", time},
			{"easetype", easing},
		};
		if(onComplete != null) h["oncomplete"] = onComplete;
		iTween.ScaleTo(obj, h);
	}
}
