/*
 * Broadcasts each fired GameEvent to every registered handler through one private multicast event,
 * which is cleared when the component is destroyed.
 */
using UnityEngine;

public class GameEventManager : MonoBehaviour
{
    private event GameEventHandler OnGameEvent;

    public void FireEvent(GameEvent e)
    {
        if (OnGameEvent != null)
        {
            OnGameEvent(e);
        }
    }

    public void AddGameEventHandler(GameEventHandler handler)
    {
        // Removing first keeps a handler from being registered twice.
        RemoveGameEventHandler(handler);
        OnGameEvent += handler;
    }

    public void RemoveGameEventHandler(GameEventHandler handler)
    {
        OnGameEvent -= handler;
    }

    public void OnDestroy()
    {
        OnGameEvent = null;
    }
}
