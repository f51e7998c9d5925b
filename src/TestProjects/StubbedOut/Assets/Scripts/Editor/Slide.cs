/*
 * Slides an object back and forth between two local points on one axis; each iTween move chains
 * the next through its oncomplete callback and calls virtual hooks that subclasses can override.
 */
using UnityEngine;
using System.Collections;

public class Slide : MonoBehaviour
{

    public enum InitialDirection
    {
        Left, Right, Up, Down
    }

    

    public GameObject Sprite;

    public float Distance;
    public float Speed;
    public bool RandomizeStart;

    public InitialDirection Direction;

    public float StartDelay;
    public float MoveDelay;

    Vector3[] _path;
    int _pathIndex;
    public bool AutoStart = true;
    
    SpriteBase[] sprites;

    public IEnumerator Start()
    {
        Vector3 mod = Vector3.zero;
        if (Sprite == null)
        {
            Sprite = gameObject;
            // When the component moves its own object, the path is offset by its starting local
            // position, so it slides around where it was placed rather than around the parent's
            // origin.
            mod = transform.localPosition;
        }

        
        if (Direction == InitialDirection.Up)
        {
            _path = new Vector3[]{
				new Vector3(0, Distance, 0) + mod,
				new Vector3(0, -Distance, 0) + mod
			};
        } else if (Direction == InitialDirection.Down) {
            _path = new Vector3[]{
				new Vector3(0, -Distance, 0) + mod,
				new Vector3(0, Distance, 0) + mod
			};
        } else if (Direction == InitialDirection.Left) {
            _path = new Vector3[]{
				new Vector3(-Distance, 0, 0) + mod,
				new Vector3(Distance, 0, 0) + mod
			};
        } else
        {
            // Right is the fallback case. Example: Distance 2 and mod (1,0,0) give the path
            // (3,0,0), then (-1,0,0).
            _path = new Vector3[]{
				new Vector3(Distance, 0, 0) + mod,
				new Vector3(-Distance, 0, 0) + mod
			};
        }

        sprites = GetComponentsInChildren<SpriteBase>();

        if (AutoStart)
        {
            if (StartDelay > 0)
            {
                // With RandomizeStart the delay is anywhere from 0 to StartDelay, which staggers
                // several sliders.
                yield return new WaitForSeconds(RandomizeStart ? Random.Range(0, StartDelay) : StartDelay);
            }
            Animate();
        }
    }

    public void Animate()
    {
        


        Vector3 position = _path[_pathIndex];
        // Advancing the index before the move makes it alternate 0, 1, 0, 1 between the two path
        // points.
        _pathIndex = (_pathIndex + 1) % _path.Length;

        OnAnimationCompleted();

        StartCoroutine(iTween.MoveTo(Sprite, iTween.Hash(
				"position", position,
				"speed", Speed,
				"oncomplete", "Animate",
				"oncompletetarget", gameObject,
				"easetype", iTween.EaseType.easeInOutSine,
				"islocal", true,
				"delay", MoveDelay,
                "onstart", "OnAnimationStarted",
                "onstarttarget", gameObject
				)));
    }



    protected virtual void OnAnimationStarted()
    {
    }

    protected virtual void OnAnimationCompleted()
    {
    }
}
