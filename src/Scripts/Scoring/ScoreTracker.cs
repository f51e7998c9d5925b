/*
 * Keeps a running score from tile-pop, cell-pop and shuffle events, using point values from
 * ScoreConfig. After each scored event it notifies handlers with the new total.
 */
using System;
using System.Collections.Generic;

public class ScoreTracker {
	public delegate void ScoreUpdateHandler(int score);
	private event ScoreUpdateHandler OnScoreUpdate;

	public int Score { get; private set; }

	private ScoreConfig _config;

	public ScoreTracker(ScoreConfig config) {
		_config = config;
	}

	private void FireEvent(int score) {
		if (OnScoreUpdate != null) {
			OnScoreUpdate(score);
		}
	}

	public void AddScoreUpdateHandler(ScoreUpdateHandler handler) {
		// Removing first keeps a handler from being subscribed twice.
		RemoveScoreUpdateHandler(handler);
		OnScoreUpdate += handler;
	}

	public void RemoveScoreUpdateHandler(ScoreUpdateHandler handler) {
		OnScoreUpdate -= handler;
	}

	public void OnDestroy() {
		OnScoreUpdate = null;
	}

	public void HandleGameEvent(GameEvent e) {
		if ((e.Type == GameEventType.TILEPOP || e.Type == GameEventType.CELLPOP || e.Type == GameEventType.SHUFFLE)) {
			Score += GetScore(e.Type, e.Properties);
			FireEvent(Score);
		}
	}

	/// <summary>
	/// Base points come from the type's key. Each other property adds its key's points times
	/// (depth+1) times its value. Depth does not scale the base, and keys missing from the map
	/// score 0. Example: base 10, key "x" 5, depth 2, x=3 gives 10+5×3×3=55.
	/// </summary>
	public int GetScore(GameEventType type, Dictionary<string, int> properties = null) {
		if (properties == null) {
			properties = new Dictionary<string, int>();
		}

		string key = StatCounter.CreateKey(type);
		int points = GetScore(key);

		int multiplier = 1;
		if (properties.ContainsKey("depth")) {
			multiplier = properties["depth"] + 1;
		}

		foreach(KeyValuePair<string, int> pair in properties) {
			if (pair.Key == "depth") { continue; }
			key = StatCounter.CreateKey(type, pair.Key);
			points += GetScore(key, multiplier) * pair.Value;
		}

		return points;
	}

	public int GetScore(string key, int multiplier = 1) {
		int points = 0;
		if (_config.ScoreMap.ContainsKey(key)) {
			points = _config.ScoreMap[key] * multiplier;
		}

		return points;
	}
}
