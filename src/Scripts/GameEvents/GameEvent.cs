/*
 * Game event record with a type and integer properties; a missing property map becomes an empty
 * one, never null.
 */
using System.Collections.Generic;

public class GameEvent {
	public GameEvent(GameEventType type, Dictionary<string, int> properties = null) {
		Type = type;
		Properties = properties == null ? new Dictionary<string, int>() : properties;
	}

	public GameEventType Type { get; private set; }
	public Dictionary<string, int> Properties { get; private set; }
}
