/*
 * Plays a set of story frames as one unit, either one after another or all at once. The order is
 * chosen separately for entry and exit. Init hides every frame, and StoryPage waits on the PlayIn
 * and PlayOut coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StoryFrameGroup : MonoBehaviour {
    public StoryFrame[] Frames;
    public enum FramePlayOrder
    {
        Parallel,
        Serial
    }

    public FramePlayOrder OrderIn = FramePlayOrder.Serial;
    /// <summary>
    /// There is no initializer, so exit defaults to Parallel, the first enum value.
    /// </summary>
    public FramePlayOrder OrderOut;
     
    public void Init()
    {
        foreach (StoryFrame sf in Frames)
        {
            sf.Init();
        }
    }

    public IEnumerator PlayIn()
    {
        List<Coroutine> routines = new List<Coroutine>();

        foreach (StoryFrame frame in Frames)
        {
            Coroutine c = StartCoroutine(frame.PlayIn());

            if (OrderIn == FramePlayOrder.Serial)
            {
                // Serial: the next frame starts only after all of this frame's effects finish.
                yield return c;
            }
            else
            {
                routines.Add(c);
            }
        }

        // Empty in serial mode. In parallel mode this waits until the slowest frame is done.
        foreach (Coroutine c in routines)
        {
            yield return c;
        }
    }

    public IEnumerator PlayOut()
    {
        List<Coroutine> routines = new List<Coroutine>();

        foreach (StoryFrame frame in Frames)
        {
            Coroutine c = StartCoroutine(frame.PlayOut());

            if (OrderOut == FramePlayOrder.Serial)
            {
                yield return c;
            }
            else
            {
                routines.Add(c);
            }
        }

        foreach (Coroutine c in routines)
        {
            yield return c;
        }
    }

    public float GetHeight()
    {
        // Height of the tallest frame, or 0 when Frames is empty.
        float height = 0;

        foreach( StoryFrame frame in Frames)
        {
            float frameHeight = frame.GetHeight();

            if (frameHeight > height)
            {
                height = frameHeight;
            }
        }

        return height;
    }
}
