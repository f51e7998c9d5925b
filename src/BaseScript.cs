using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the game's scripts: coroutine helpers that start work and wait for it.
/// </summary>
public class BaseScript : MonoBehaviour
{
	/// <summary>
	/// Starts the routine; yielding the result waits until it ends.
	/// </summary>
	public Coroutine StartAndWaitFor(IEnumerator routine)
	{
		return StartCoroutine(routine);
	}

	/// <summary>
	/// Starts every routine at once and waits until all of them end.
	/// </summary>
	public Coroutine StartAndWaitForParallelExecution(IEnumerable<IEnumerator> routines)
	{
		List<Coroutine> running = new List<Coroutine>();
		foreach (IEnumerator routine in routines)
		{
			running.Add(StartCoroutine(routine));
		}
		return StartCoroutine(WaitForAll(running));
	}

	private IEnumerator WaitForAll(List<Coroutine> running)
	{
		foreach (Coroutine coroutine in running)
		{
			yield return coroutine;
		}
	}

	/// <summary>
	/// Waits until the condition holds, checking once a frame.
	/// </summary>
	public IEnumerator WaitUntil(AsyncCondition condition)
	{
		while (!condition())
		{
			yield return null;
		}
	}
}
