/*
 * Maps score keys to point values; starts empty, never null.
 */
using System.Collections.Generic;

using JsonFx.Json;

public class ScoreConfig {
	public ScoreConfig() {
		ScoreMap = new Dictionary<string, int>();
	}

	public Dictionary<string, int> ScoreMap { get; private set; }
}
