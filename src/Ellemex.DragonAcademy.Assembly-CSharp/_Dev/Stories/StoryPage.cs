/*
 * Top of the story structure: a page plays its frame groups in or out, serially or in parallel,
 * the same way a group plays its frames. Each group runs as a nested coroutine. A serial page
 * therefore waits for a whole group, with its own serial or parallel frames, before it starts the
 * next.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StoryPage : MonoBehaviour {
    public StoryFrameGroup[] Groups;

    public enum GroupPlayOrder
    {
        Parallel,
        Serial
    }

    public GroupPlayOrder OrderIn = GroupPlayOrder.Serial;
    /// <summary>
    /// Defaults to Parallel, because it has no initializer.
    /// </summary>
    public GroupPlayOrder OrderOut;
     
    public void Init()
    {
        foreach (StoryFrameGroup sfg in Groups)
        {
            sfg.Init();
        }
    }

    public IEnumerator PlayIn()
    {
        List<Coroutine> routines = new List<Coroutine>();

        foreach (StoryFrameGroup frameGroup in Groups)
        {
            Coroutine c = StartCoroutine(frameGroup.PlayIn());

            if (OrderIn == GroupPlayOrder.Serial)
            {
                yield return c;
            }
            else
            {
                routines.Add(c);
            }
        }

        // Only parallel mode fills this list. Waiting in order ends when the last group finishes.
        foreach (Coroutine c in routines)
        {
            yield return c;
        }
    }

    public IEnumerator PlayOut()
    {
        List<Coroutine> routines = new List<Coroutine>();

        foreach (StoryFrameGroup frameGroup in Groups)
        {
            Coroutine c = StartCoroutine(frameGroup.PlayOut());

            if (OrderOut == GroupPlayOrder.Serial)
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
}
