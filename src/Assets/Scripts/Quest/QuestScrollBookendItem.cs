/*
 * A RowBase<Quest> row with no content of its own; Load ignores its quest.
 */
using UnityEngine;

public class QuestScrollBookendItem : RowBase<Quest> 
{
    #region called by animator
    public override void Awake()
    {
        base.Awake();
    }

    public override void Load(Quest quest)
    {
    }
    #endregion
}
