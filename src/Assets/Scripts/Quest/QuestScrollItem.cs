/*
 * Abstract base for quest scroll rows that holds a map controller, a background sprite and a
 * quest; Load does nothing unless overridden.
 */
using UnityEngine;

abstract public class QuestScrollItem : MonoBehaviour
{
    #region Hooked Up Inspector Values
    public MapController Controller;
    public SpriteRoot Background;
    #endregion

    #region Public data accessible to the world
    public Quest Quest;
    #endregion

    public virtual void Load(Quest q) { }
}
