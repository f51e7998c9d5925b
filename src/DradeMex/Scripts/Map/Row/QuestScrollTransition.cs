/*
 * A quest scroll row whose Load ignores the quest and builds nothing.
 */
using UnityEngine;

public class QuestScrollTransition : QuestScrollItem
{

    public override void Load(Quest q)
    {
        // no background
    }
}
