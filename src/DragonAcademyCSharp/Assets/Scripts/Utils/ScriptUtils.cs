/*
 * Extension methods on MonoBehaviour for fading sprites and creating objects. Each fade helper
 * starts a coroutine that launches an alpha tween on a SpriteRoot and then waits out its duration.
 * The CreateObject overloads chain into one another: the basic ones instantiate a prefab and
 * return null for a null prefab, the faction overloads pick a prefab from an array by enum value,
 * the grid overloads turn cells into world positions, the parent overloads reparent the result,
 * and the generic overloads return a component of the new object.
 */
using System.Collections;
using UnityEngine;

public static class ScriptUtils
{
	#region Fade In / Fade Out
	public static Coroutine FadeIn(this MonoBehaviour script, SpriteRoot obj, float duration, EZAnimation.EASING_TYPE easing = EZAnimation.EASING_TYPE.Linear)
	{
		// Fades alpha from 0 to 1; FadeOut below runs from 1 to 0.
		return script.StartCoroutine(Fade(obj, duration, 0, 1, easing));
	}

	public static Coroutine FadeOut(this MonoBehaviour script, SpriteRoot obj, float duration, EZAnimation.EASING_TYPE easing = EZAnimation.EASING_TYPE.Linear)
	{
		return script.StartCoroutine(Fade(obj, duration, 1, 0, easing));
	}

	public static Coroutine Fade(this MonoBehaviour script, SpriteRoot obj, float duration,
		float start, float end, EZAnimation.EASING_TYPE easing = EZAnimation.EASING_TYPE.Linear)
	{
		// This call resolves to the private iterator overload, because its first argument is the
		// SpriteRoot rather than a MonoBehaviour.
		return script.StartCoroutine(Fade(obj, duration, start, end, easing));
	}

	private static IEnumerator Fade(SpriteRoot obj, float duration, float start, float end,
		EZAnimation.EASING_TYPE easing = EZAnimation.EASING_TYPE.Linear)
	{
		// Starts the tween with RGB fixed at 0.5 and only alpha moving from start to end, with no
		// delay, no callbacks, and the interpolator for the chosen easing.
		FadeSpriteAlpha.Do(obj, EZAnimation.ANIM_MODE.FromTo, new Color(0.5f, 0.5f, 0.5f, start),
				new Color(0.5f, 0.5f, 0.5f, end), EZAnimation.GetInterpolator(easing), duration, 0f, null, null);
		// Waiting for the same duration lets a caller yield on the returned Coroutine until the
		// fade has run.
		yield return new WaitForSeconds(duration);
	}
	#endregion

	#region Object Creation
	/// <summary>
	/// The script argument only provides the extension syntax; instantiation does not depend on it.
	/// </summary>
	public static GameObject CreateObject(this MonoBehaviour script, GameObject prefab)
	{
		if (prefab == null)
		{
			return null;
		}
		return (GameObject)(GameObject.Instantiate(prefab));
	}

	public static GameObject CreateObject(this MonoBehaviour script, GameObject[] prefabs, GameFaction faction)
	{
		// Returns null for a null array, an array with fewer than six entries, the NONE faction,
		// or an empty slot; otherwise the prefab at the faction's numeric value is used.
		if (prefabs == null || prefabs.Length < 6 || faction == GameFaction.NONE || prefabs[(int)faction] == null)
		{
			return null;
		}
		return (GameObject)(GameObject.Instantiate(prefabs[(int)faction]));
	}

	public static GameObject CreateObject(this MonoBehaviour script, GameObject prefab, Vector3 worldPos)
	{
		if (prefab == null)
		{
			return null;
		}
		// The object is placed at worldPos with no rotation.
		return (GameObject)(GameObject.Instantiate(prefab, worldPos, Quaternion.identity));
	}
	
	public static GameObject CreateObject(this MonoBehaviour script, GameObject[] prefabs, GameFaction faction, Vector3 worldPos)
	{
		if (prefabs == null || prefabs.Length < 6 || faction == GameFaction.NONE || prefabs[(int)faction] == null)
		{
			return null;
		}
		return (GameObject)(GameObject.Instantiate(prefabs[(int)faction], worldPos, Quaternion.identity));
	}

	public static GameObject CreateObject(this MonoBehaviour script, GameObject[] prefabs, GameFaction faction, GridCell cell, RenderOrder layer)
	{
		if (prefabs == null || prefabs.Length < 6 || faction == GameFaction.NONE || prefabs[(int)faction] == null)
		{
			return null;
		}
		// Goes through the single-prefab cell overload, which places the object at the cell's
		// center.
		return script.CreateObject(prefabs[(int)faction], cell, layer);
	}

	/// <summary>
	/// localPos defaults to the zero vector, which puts the object at its parent's origin.
	/// </summary>
	public static GameObject CreateObject(this MonoBehaviour script, GameObject prefab, GameObject parent, Vector3 localPos = default(Vector3))
	{
		GameObject obj = script.CreateObject(prefab);
		if (obj != null)
		{
			// The parent is set before localPosition, so the position is applied in the parent's
			// space.
			obj.transform.parent = parent.transform;
			obj.transform.localPosition = localPos;
		}
		return obj;
	}

	public static GameObject CreateObject(this MonoBehaviour script, GameObject[] prefabs, GameFaction faction,
		GameObject parent, GridCell cell, RenderOrder layer)
	{
		if (prefabs == null || prefabs.Length < 6 || faction == GameFaction.NONE || prefabs[(int)faction] == null)
		{
			return null;
		}
		return script.CreateObject(prefabs[(int)faction], parent, cell, layer);
	}

	public static GameObject CreateObject(this MonoBehaviour script, GameObject prefab, GridCell cell, RenderOrder layer)
	{
		// Places the object at the cell's center for the given render layer.
		return script.CreateObject(prefab, cell.CenterWorldPosition(layer));
	}

	public static GameObject CreateObject(this MonoBehaviour script, GameObject prefab, GridCell cell1, GridCell cell2, RenderOrder layer)
	{
		// Uses the midpoint of the two cell centers: centers at (0,0,0) and (2,4,0) give (1,2,0).
		return script.CreateObject(prefab, (cell1.CenterWorldPosition(layer) + cell2.CenterWorldPosition(layer)) / 2f);
	}

	public static GameObject CreateObject(this MonoBehaviour script, GameObject prefab, GameObject parent, GridCell cell, RenderOrder layer)
	{
		GameObject obj = script.CreateObject(prefab, cell, layer);
		if (obj != null) 
		{
			// Setting transform.parent keeps the world position taken from the cell, so only the
			// hierarchy changes.
			obj.transform.parent = parent.transform;
		}
		return obj;
	}
	#endregion

	#region Object and Component Creation (Generic)
	/// <summary>
	/// Returns null if no object was created or it lacks a T component; in the second case the
	/// object still exists in the scene.
	/// </summary>
	public static T CreateObject<T>(this MonoBehaviour script, GameObject prefab) where T : UnityEngine.Component
	{
		GameObject obj = script.CreateObject(prefab);
		return (obj != null ? obj.GetComponent<T>() : null);
	}

	public static T CreateObject<T>(this MonoBehaviour script, GameObject prefab, Vector3 worldPos) where T : UnityEngine.Component
	{
		GameObject obj = script.CreateObject(prefab, worldPos);
		return (obj != null ? obj.GetComponent<T>() : null);
	}

	public static T CreateObject<T>(this MonoBehaviour script, GameObject prefab, GameObject parent, Vector3 localPos = default(Vector3)) where T : UnityEngine.Component
	{
		GameObject obj = script.CreateObject(prefab, parent, localPos);
		return (obj != null ? obj.GetComponent<T>() : null);
	}

	public static T CreateObject<T>(this MonoBehaviour script, GameObject prefab, GridCell cell, RenderOrder layer) where T : UnityEngine.Component
	{
		GameObject obj = script.CreateObject(prefab, cell, layer);
		return (obj != null ? obj.GetComponent<T>() : null);
	}

	public static T CreateObject<T>(this MonoBehaviour script, GameObject prefab, GameObject parent, GridCell cell, RenderOrder layer) where T : UnityEngine.Component
	{
		GameObject obj = script.CreateObject(prefab, parent, cell, layer);
		return (obj != null ? obj.GetComponent<T>() : null);
	}
	#endregion
}
