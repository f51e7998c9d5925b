/*
 * Holds copied tile and cell-feature counts and answers count queries, returning 0 for any key it
 * lacks.
 */
using System.Collections.Generic;

public class GridSnapshot
{
 
	Dictionary<TileConfig, int> _tileCounts;
	Dictionary<CellFeature, int> _cellFeatureCounts;

	public GridSnapshot(Dictionary<TileConfig, int> tileCounts, Dictionary<CellFeature, int> cellFeatureCounts)
	{
		// Copying the entries means later edits to the caller's dictionaries do not change this
		// snapshot.
		_tileCounts = new Dictionary<TileConfig, int>(tileCounts);
		_cellFeatureCounts = new Dictionary<CellFeature, int>(cellFeatureCounts);
	}
	public int GetCellFeatureCount(CellFeature feature)
	{
		if (_cellFeatureCounts.ContainsKey(feature))
		{
			return _cellFeatureCounts[feature];
		}
		return 0 ;
	}
	public int GetTileCount(TileType type, GameFaction faction)
	{
		var key = new TileConfig(type, faction);
		if (_tileCounts.ContainsKey(key))
		{
			return _tileCounts[key];
		}
		return 0 ;
	}
	public int GetTileCount(TileType type)
	{
		// This reads only the count stored under NONE as the faction, not a sum across factions.
		return GetTileCount(type, GameFaction.NONE);
	}

	public int GetTileCount(GameFaction faction)
	{
		return GetTileCount(TileType.NONE, faction);
	}

}
