/*
 * Counts game events at three scopes at once: the lifetime, the current game and the current move.
 * Each counted event adds one under its type name, and adds each property value under a
 * "TYPE.property" key, in all three StatData objects. TILEMOVE and GAMESTART first swap in a fresh
 * move or game scope. Only LifeStats is serialized.
 */
using System;
using System.Collections.Generic;

public class StatCounter
{
    public enum Scope
    {
        NONE,
        LIFE,
        GAME,
        MOVE
    };

    public StatCounter()
    {
        if (LifeStats == null)
        {
            LifeStats = new StatData();
        }
        GameStats = new StatData();
        MoveStats = new StatData();

        ScopeStats = new Dictionary<Scope, StatData>
        {
            { Scope.LIFE, LifeStats },
            { Scope.GAME, GameStats },
            { Scope.MOVE, MoveStats }
        };
    }

    public StatData LifeStats { get; private set; }
    [JsonFx.Json.JsonIgnore] public StatData GameStats { get; private set; }
    [JsonFx.Json.JsonIgnore] public StatData MoveStats { get; private set; }
    [JsonFx.Json.JsonIgnore] public Dictionary<Scope, StatData> ScopeStats;

    /// <summary>
    /// MILESTONECOMPLETE and DRAGONPOWERSTARTING return before counting, so they change no scope.
    /// ScopeStats is repointed on each swap so lookups by scope see the new object.
    /// </summary>
    public void HandleGameEvent(GameEvent e)
    {
        switch(e.Type)
        {
            case GameEventType.TILEMOVE:
                MoveStats = new StatData();
                ScopeStats[Scope.MOVE] = MoveStats;
                break;
            case GameEventType.GAMESTART:
                GameStats = new StatData();
                ScopeStats[Scope.GAME] = GameStats;
                break;
            case GameEventType.MILESTONECOMPLETE:
            case GameEventType.DRAGONPOWERSTARTING:
                return;
            default:
                break;
        }

        LifeStats.Add(e.Type.ToString(), 1);
        GameStats.Add(e.Type.ToString(), 1);
        MoveStats.Add(e.Type.ToString(), 1);

        foreach (var kvp in e.Properties)
        {
            var key = CreateKey(e.Type, kvp.Key);
            LifeStats.Add(key, kvp.Value);
            GameStats.Add(key, kvp.Value);
            MoveStats.Add(key, kvp.Value);
        }
    }

    /// <summary>
    /// Example: CreateKey(TILEMOVE, "color", 3) gives "TILEMOVE.color.3"; with no properties the
    /// key is just the type name.
    /// </summary>
    public static string CreateKey(GameEventType type, params object[] properties)
    {
        var key = type.ToString();
        foreach (var prop in properties)
        {
            key = key + '.' + prop.ToString();
        }

        return key;
    }
}
