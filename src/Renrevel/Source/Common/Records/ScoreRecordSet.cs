/*
 * Holds the scores recorded for one level and derives the highest of them on first read; Account
 * builds these with a single record per completed milestone.
 */
using UnityEngine;
using JsonFx.Json;
using System;

public class ScoreRecordSet
{
	public string LevelId;
	public ScoreRecord[] Scores = new ScoreRecord[0];
	

	public ScoreRecordSet()
	{
		this.LevelId = String.Empty;
		this.Scores = new ScoreRecord[0];
	}

	public ScoreRecordSet( string levelId, ScoreRecord[] scores )
	{
		this.LevelId = levelId;
		this.Scores = scores;
	}

	[JsonIgnore]
	protected int _highScore = -1;
	[JsonIgnore]
	public int HighScore 
	{
		get
		{
			// -1 marks the value as not computed; the result starts at 0, so an empty or
			// all-negative Scores gives 0, and later changes to Scores are not reflected.
			if( _highScore == -1 )
			{
				_highScore = 0;
				foreach( ScoreRecord sr in Scores )			
					_highScore = Mathf.Max( _highScore, sr.Score );
				
			}
			
			return _highScore;
		}
	}

}

public class ScoreRecord
{
	public int Score;
	public DateTime CreatedAt;
}
