using System.Collections;
using System.Collections.Generic;
using ClientSDK.Renrevel;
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
	/// Starts every routine, after the delay and the interval between each start, and waits until all of them end.
	/// </summary>
	public Coroutine StartAndWaitForParallelExecution(IEnumerable<IEnumerator> routines, float delay = 0f, float interval = 0f)
	{
		return StartCoroutine(ParallelMerge(routines, delay, interval));
	}

	public Coroutine StartAndWaitForParallelExecution(params IEnumerator[] routines)
	{
		return StartCoroutine(ParallelMerge(routines));
	}

	public Coroutine StartAndWaitForParallelExecution(float delay, float interval, params IEnumerator[] routines)
	{
		return StartCoroutine(ParallelMerge(routines, delay, interval));
	}

	/// <summary>
	/// One routine that runs the routines side by side, after the delay and the interval between each start.
	/// </summary>
	public IEnumerator ParallelMerge(params IEnumerator[] routines)
	{
		return ParallelMerge(routines, 0f);
	}

	public IEnumerator ParallelMerge(IEnumerable<IEnumerator> routines, float delay = 0f, float interval = 0f)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		List<Coroutine> running = new List<Coroutine>();
		foreach (IEnumerator routine in routines)
		{
			running.Add(StartCoroutine(routine));
			if (interval > 0f)
			{
				yield return new WaitForSeconds(interval);
			}
		}
		foreach (Coroutine coroutine in running)
		{
			yield return coroutine;
		}
	}

	/// <summary>
	/// One routine that runs the routines one after another.
	/// </summary>
	public IEnumerator SerialMerge(params IEnumerator[] routines)
	{
		foreach (IEnumerator routine in routines)
		{
			yield return routine;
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

	/// <summary>
	/// Waits until the server operation is done, checking once a frame.
	/// </summary>
	public IEnumerator WaitFor(IAsyncOp operation)
	{
		while (!operation.Done)
		{
			yield return null;
		}
	}
}
