/*
 * Puzzle record fetched from DataCache by level id, holding its id and puzzle string.
 */
using UnityEngine;
using ClientSDK.Renrevel;

public class CogsPuzzle : DataObject
{
	public CogsPuzzle() : base() { }

	public static CogsPuzzle GetPuzzle( string levelId )
	{
		return DataCache.Find<CogsPuzzle>( levelId );
	}

	public string Id { get; private set; }
	public string Puzzle { get; private set; }
}
