/*
 * Quest event record with a static broadcast. FireEvent passes any QuestEvent subclass to every
 * subscriber and does nothing when there are none.
 */
using System;
using System.Collections.Generic;

public class QuestEvent {
	/// <summary>
	/// Static, so subscribers receive every event until they unsubscribe.
	/// </summary>
	public static event QuestEventHandler OnQuestEvent;

	public QuestEvent(QuestEventType type, Quest quest = null, Milestone milestone = null, Dictionary<string, string> properties = null) {
		Type = type;
		Quest = quest;
		Milestone = milestone;
		Properties = properties;
	}

	public QuestEventType Type { get; private set; }
	public Quest Quest { get; private set; }
	public Milestone Milestone { get; private set; }
	public Dictionary<string, string> Properties { get; private set; }

	public static void FireEvent<T>(T e) where T : QuestEvent {
		if (OnQuestEvent != null) {
			OnQuestEvent(e);
		}
	}
}
