using UnityEngine;

/// <summary>
/// Event handler interface for GameEvents.
/// </summary>
public delegate void GameEventHandler(GameEvent e);

/// <summary>
/// Event types.
/// </summary>
public enum GameEventType
{
	/// <summary>
	/// NONE is 0, the default. Members are positional, so inserting one renumbers all later values.
	/// </summary>
	NONE,
	TILEMOVE,
	TILEMOVERESOLVED,
	TILEMOVECOMPLETE,
	TILEPOP,
	CELLPOP,
	GAMESTART,
	GAMEOVER,
	MILESTONECOMPLETE,
	BOOSTERPRESSED,
	BOOSTERADDED,
	MOVESADDED,
	TIMEADDED,
	BOOSTEREXECUTES,
	BOOSTERUSED,
	PRODUCTPURCHASED,
	DRAGONPOWERUSED,
	DRAGONPOWERSTARTING,
	TILEMATCH,
	SHUFFLE,
	WOBBLINENCASED,
}
