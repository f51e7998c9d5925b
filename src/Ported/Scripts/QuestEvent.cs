using UnityEngine;

using ClientSDK.Renrevel;

/// <summary>
/// Delegate for QuestEvents.
/// </summary>
public delegate void QuestEventHandler(QuestEvent e);

/// <summary>
/// Types of rigged events that can occur within the Quest.
/// </summary>
public enum QuestEventType
{
	/// <summary>
	/// MILESTONE_PRESSED is 0, the default. Members are positional, so reordering changes their
	/// values.
	/// </summary>
	MILESTONE_PRESSED,
	FB_PICS_PRESSED,
	RETURN_TO_MARKER,
	MOVE_MAP,
	CHECK_IF_GATE_OPEN,
	GLOW_EPISODES,
	UNGLOW_EPISODES,
	LOCK_EPISODES,
	UNLOCK_EPISODES,
	SHOW_STARS_LEFT,
	SHOW_KEY_ON_BOOK,
	HIDE_KEY_ON_BOOK,
	SHOW_EPISODES_LOCK,
	SHOW_UNLOCK
}
