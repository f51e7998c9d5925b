using System.Collections;
using UnityEngine;

/// <summary>
/// Asynchronous coroutine that returns a value.
/// </summary>
public interface IAsyncRoutine<T> : IEnumerator
{

	//Properties---------------------------------------------

	/// <summary>
	/// Value.
	/// </summary>
	T Value { get; }
}
