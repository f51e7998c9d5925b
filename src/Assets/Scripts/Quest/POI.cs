using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class for any points of interest, which are usually markers placed on a map in a location,
/// and invoke a dialog when tapped
/// </summary>
public abstract class POI : MonoBehaviour
{
    // Called when the user interacts with the POI
    public abstract void OnTap();

    /// <summary>
    /// The action to perform when the POI is unlocked
    /// </summary>
    public abstract IEnumerator AnimateUnlock();
}
