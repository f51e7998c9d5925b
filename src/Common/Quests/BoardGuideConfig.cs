/*
 * Per-level guide configuration: identifiers plus the guide steps to run at board start, at a win,
 * before or after given move counts, and when a named dialog callback fires. Each step map goes
 * from an action key to that action's parameter dictionary.
 */
using System.Collections.Generic;
using ClientSDK.Renrevel;

public class BoardGuideConfig : DataObject
{
    public string Id { get; private set; }
    public string HumanId { get; private set; }
    public bool Enabled { get; private set; }
    public bool HintEnabled { get; private set; }

    public Dictionary<string, Dictionary<string, object>> BoardStartGuides { get; set; }
    public Dictionary<string, Dictionary<string, object>> BoardWinGuides { get; set; }
    public MoveGuideSet[] BoardMoveStartGuides { get; set; }
    public MoveGuideSet[] BoardMoveEndGuides { get; set; }
    public CallbackGuideSet[] CallbackGuides { get; set; }
}
