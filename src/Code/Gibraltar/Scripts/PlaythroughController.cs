/*
 * Runs a looping sequence of levels across scene loads. StartPlaythrough keeps the level list and
 * score config in static fields and restores a saved position. ContinuePlaythrough saves the
 * current position. Each Start in the reloaded scene launches the next level.
 */
using UnityEngine;
using ClientSDK;
using ClientSDK.Renrevel;

public class PlaythroughController : MonoBehaviour {
	private static readonly string PLAYTHROUGH_INDEX_KEY = "playthrough_index";
	
	private static string[] _levelIds;
	private static int _curLevelIndex;
	private static ScoreConfig _scoreConfig;
	
	public static void StartPlaythrough( string[] levelIds, ScoreConfig scoreConfig ) {
		_levelIds = levelIds;
		_curLevelIndex = 0;
		_scoreConfig = scoreConfig;
		
		if( PlayerPrefs.HasKey( PLAYTHROUGH_INDEX_KEY ) ) {
				_curLevelIndex = PlayerPrefs.GetInt( PLAYTHROUGH_INDEX_KEY );
		}
		
		SceneTransition.LoadLevel("Playthrough");
	}
	
	public static void ContinuePlaythrough() {
		PlayerPrefs.SetInt( PLAYTHROUGH_INDEX_KEY, _curLevelIndex );
		PlayerPrefs.Save();
		
		SceneTransition.LoadLevel("Playthrough");
	}
	
    public void Start() {
		Debug.Log( "*** PlaythroughController.Start()" );
		
		// Post-increment plus modulo wraps past the end: with three levels and index 4, level 1
		// plays and the index becomes 5.
		LevelConfig levelConfig = DataCache.Find<LevelConfig>( _levelIds[_curLevelIndex++ % _levelIds.Length] );
		PlayerConfig playerConfig = new PlayerConfig( Account.Instance.PrivateData.CurrentDragon, new BoosterType[]{} );
		
		GameController.StartGame( _scoreConfig, levelConfig, playerConfig, null );
    }
}
