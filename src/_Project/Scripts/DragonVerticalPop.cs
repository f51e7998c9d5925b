/*
 * Spawns the vertical pop effect at this position, using a pooled BoardEffects instance if one is
 * returned and a fresh prefab copy if not. It then destroys its own object after 0.1 seconds.
 */
using UnityEngine;
using System.Collections;

public class DragonVerticalPop : BaseScript
{
    public GameObject Effect;

    /// <summary>
    /// Spawns the prefab effect and removes this object.
    /// </summary>
    public IEnumerator Start()
    {
        GameObject obj = ObjectPool.GetInstance("BoardEffects").Instantiate(Effect.name);
        if (obj == null)
        {
            Instantiate(Effect, transform.position, Quaternion.identity);
        }
        else
        {
            obj.transform.position = transform.position;
        }
        yield return new WaitForSeconds(0.1f);
        Destroy(gameObject);
    }
}
