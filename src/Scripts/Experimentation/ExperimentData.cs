/*
 * Read-only shape of experiment configuration: each experiment lists its app stores and weighted
 * groups, and each group carries a data map.
 */
using System.Collections.Generic;

using JsonFx.Json;

public class ExperimentData {
	public List<Experiment> Experiments { get; private set; }
}

public class Experiment {
	public string Id { get; private set; }
	public bool Dynamic { get; private set; }
	public List<string> AppStores { get; private set; }
	public List<ExperimentGroup> Groups { get; private set; }
}

public class ExperimentGroup {
	public string Id { get; private set; }
	/// <summary>
	/// Relative share of assignments; a group with weight 0 is never picked.
	/// </summary>
	public int Weight { get; private set; }
	public Dictionary<string, object> Data { get; private set; }
}
