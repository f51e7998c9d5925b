using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Interface for an object that can be managed by the ElementPool.
/// </summary>
public interface Poolable
{
	/// <summary>
	/// The only member the pool can call on a managed object.
	/// </summary>
	void Dispose();
}
