/*
 * When it starts, moves its game object 512 units along x over one second at constant speed.
 */
using UnityEngine;
using System.Collections;

public class LineEffect : MonoBehaviour
{
    public LineEffect()
    {
    }

    public void Start()
    {
        Hashtable args = iTween.Hash("amount", new Vector3(512, 0, 0), "time", 1.0f, "easetype", iTween.EaseType.linear);

        StartCoroutine(iTween.MoveBy(this.gameObject, args));
    }
}
