/*
 * Static helpers for social features: a shared cache of profile picture textures keyed by account
 * id, picking a picture URL for an account, coroutines that download a picture and pass the
 * texture or null to a callback, a builder of twenty-two stub friend accounts with optional
 * milestone filtering, and a query-string parser. FBTextureCache is the one piece of shared state,
 * and either cache method creates it on first use. The picture helpers can be chained:
 * GetFBPicPath gives the URL, GetPicFromUrl loads it, and SetFBPicTexture keeps the result for
 * GetFBPicTexture, though nothing in this class calls them in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class WebUtils {
	
	/************
	 * Defines
	*************/
	public static int EARLIEST_INVITE_PROMPT_QUEST;
	public static int EARLIEST_FB_REWARD_QUEST = 1;
	public static int FB_REWARD_MILESTONE = 9;
	public static int INVITE_PROMPT_MILESTONE = 9;
	public static string GRANTED_FB_OFFER = "GrantedFacebookOffer";
	
	public const string WWW_400_ERROR = "400 Bad Request";
	public const string WWW_403_ERROR = "403 Forbidden";
	public const string WWW_404_ERROR = "404 Not Found";
	public const string WWW_FB_TIMEOUT = "Resolving host timed out: graph.facebook.com";
	public const string WWW_PIC_TIMEOUT = "Resolving host timed out: profile-b.xx.fbcdn.net";
	
	/************
	 * Texture cache
	*************/
	public static Dictionary<string, Texture2D> FBTextureCache;
	
	/// <summary>
	/// FBTextureCache maps account id to texture and stays null until GetFBPicTexture or
	/// SetFBPicTexture first runs. A lookup returns null in three cases: the cache did not exist
	/// yet (it is created and no lookup happens), the id has no entry, or null was stored for that
	/// id. Once the cache exists, a null accountId makes ContainsKey throw ArgumentNullException;
	/// before that, it just returns null.
	/// </summary>
	public static Texture2D GetFBPicTexture ( string accountId ) {
		if ( FBTextureCache == null ) {
			FBTextureCache = new Dictionary<string, Texture2D>();
			return null;
		}
		else {
			if ( !FBTextureCache.ContainsKey( accountId ) ) {
				return null;
			}
		}
		return FBTextureCache[ accountId ];
	}
	
	/// <summary>
	/// Creates the cache on demand and stores through the indexer, so setting an id twice replaces
	/// the old texture instead of throwing as Add would. A null texture is stored as is, and
	/// GetFBPicTexture then returns null for that id, the same as for a missing one.
	/// </summary>
	public static void SetFBPicTexture ( string accountId, Texture2D texture ) {
		if ( FBTextureCache == null ) {
			FBTextureCache = new Dictionary<string, Texture2D>();
		}
		
		FBTextureCache[ accountId ] = texture;
	}
	
	/************
	 * Utility methods
	*************/
	
	public static string GetFBPicPath ( Account account ) {
		string picPath = string.Empty;
		
		// The signed-in player, found by comparing with Account.Instance.Id, takes the picture
		// from ChaosSocial.Instance; any other account takes it from its "facebook" friend entry.
		if ( account.Id != Account.Instance.Id ) {
			// Throws if FriendData is null or has no "facebook" key, because the dictionary
			// indexer raises KeyNotFoundException rather than returning null.
			picPath = account.FriendData["facebook"].Picture;
		}
		else {
			picPath = ChaosSocial.Instance.Picture;
		}
		
		// A null or empty picture falls back to a fixed default picture URL, so the result is
		// never empty.
		if (string.IsNullOrEmpty(picPath)) {
			picPath = "http://graph.facebook.com/DragonAcademy/picture?type=normal";	
		}
		
		return picPath;
	}
	
	/// <summary>
	/// Coroutine: it does nothing until a MonoBehaviour runs it with StartCoroutine, and it reports
	/// through callback instead of a return value. Yielding the WWW suspends it until the download
	/// ends; then callback gets loader.texture on success or null on failure. The using block
	/// disposes the WWW once the callback has returned.
	/// </summary>
	public static IEnumerator GetPicFromUrl ( string picUrl, Action<Texture2D> callback ) {
		using ( WWW loader = new WWW( picUrl ) )
		{
			yield return loader;
			// Any non-null error takes this branch whether or not it equals one of the listed
			// texts; the error is logged and callback receives null.
			if ( loader.error == WWW_400_ERROR || loader.error == WWW_403_ERROR || loader.error == WWW_404_ERROR || loader.error == WWW_FB_TIMEOUT || loader.error == WWW_PIC_TIMEOUT || loader.error != null ) {
				Debug.Log ("** WebUtils.GetPicFromUrl. Error = " + loader.error);
				callback (null);
			}
			else if ( callback != null ) {
				// Only reached when there is no error, and skipped when callback is null, so the
				// finished download is dropped. If reading loader.texture throws, callback gets
				// null once; if the callback itself throws, the exception is swallowed and the
				// callback is called a second time with null.
				try {
					callback(loader.texture);
				}
				catch (Exception) {
					callback (null);
				}
			}
		}
	}
	
	/// <summary>
	/// Same download flow as the overload above, minus the log line. Index is passed back unchanged
	/// on every outcome, so one callback can serve several loads and tell which one finished: a
	/// request started with index 3 reports (texture, 3) or (null, 3).
	/// </summary>
	public static IEnumerator GetPicFromUrl ( string picUrl, Action<Texture2D, int> callback, int index ) {
		using ( WWW loader = new WWW( picUrl ) )
		{
			yield return loader;
			if ( loader.error == WWW_400_ERROR || loader.error == WWW_403_ERROR || loader.error == WWW_404_ERROR || loader.error == WWW_FB_TIMEOUT || loader.error == WWW_PIC_TIMEOUT || loader.error != null ) {
				callback (null, index);
			}
			else if ( callback != null ) {
				// As above, a throw leads to a call with (null, index), which is a second call
				// when the callback itself threw.
				try {
					callback(loader.texture, index);
				}
				catch (Exception) {
					callback (null, index);
				}
			}
		}
	}
	
	/// <summary>
	/// Builds twenty-two stub friend accounts afresh on every call, then filters them into a
	/// result. With milestone null, the stub list itself is returned and friendsList is ignored.
	/// Otherwise matching stubs are appended to friendsList, which must then be non-null, and that
	/// same list is returned, so calling twice with one list adds the stubs twice.
	/// onlyDistantFriends only has an effect when sameLevelOnly is true.
	/// </summary>
	public static List<Account> PopulateTestFriends ( List<Account> friendsList, Milestone milestone, bool sameLevelOnly = false, bool onlyDistantFriends = false ) {
		List<Account> tempFriendsList = new List<Account>();
		
		// Every stub follows this pattern: id "Dragon" (shared by all twenty-two, so ids cannot
		// tell them apart), milestone index 1, quest index 0, a new PrivatePlayerState, a
		// "facebook" friend entry with the same default picture URL, a friend name and display
		// name, and one-record score sets for some level keys.
		Account ac = new Account();
		ac.SetId("Dragon");
		ac.PrivateData = new PrivatePlayerState();
		ac.PublicData.CurrentMilestoneIndex = 1;
		ac.PublicData.CurrentQuestIndex = 0;
		ac.FriendData = new Dictionary<string, FriendData>();
		ac.FriendData["facebook"] = new FriendData();
		ac.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac.FriendData[ "facebook" ].Name = "Dragon 1";
		ac.SetDisplayName("Dragon Test 1");
		ac.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ac.PublicData.StarCounts = new Dictionary<string, int>();
		// Only the first three stubs set StarCounts ("main" = 100, 10 and 0); from the fourth stub
		// on, StarCounts is left as a new Account has it.
		ac.PublicData.StarCounts[ "main"] = 100;
		ScoreRecord score1 = new ScoreRecord();
		// Stub scores by position: 3000, 200, 4250, 500, then 1500 for stubs five to seventeen and
		// 0 for stubs eighteen to twenty-two; each stub uses its one score for all of its levels.
		score1.Score = 3000;
		// This stub passes the same one-element records array to both of its level score sets;
		// each stub below does the same with its own array.
		ScoreRecord[] records = new ScoreRecord[1];
		records [0] = score1;
		ac.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records );
		ac.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records );
		tempFriendsList.Add ( ac );
		
		Account ac2 = new Account();
		ac2.SetId("Dragon");
		ac2.PrivateData = new PrivatePlayerState();
		ac2.PublicData.CurrentMilestoneIndex = 1;
		ac2.PublicData.CurrentQuestIndex = 0;
		ac2.FriendData = new Dictionary<string, FriendData>();
		ac2.FriendData["facebook"] = new FriendData();
		ac2.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac2.FriendData[ "facebook" ].Name = "Dragon 2";
		ac2.SetDisplayName("Dragon Test 2");
		ac2.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ac2.PublicData.StarCounts = new Dictionary<string, int>();
		ac2.PublicData.StarCounts[ "main"] = 10;
		ScoreRecord score2 = new ScoreRecord();
		score2.Score = 200;
		ScoreRecord[] records2 = new ScoreRecord[1];
		records2 [0] = score2;
		ac2.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records2 );
		ac2.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records2 );
		tempFriendsList.Add ( ac2 );
		
		Account ac3 = new Account();
		ac3.SetId("Dragon");
		ac3.PrivateData = new PrivatePlayerState();
		ac3.PublicData.CurrentMilestoneIndex = 1;
		ac3.PublicData.CurrentQuestIndex = 0;
		ac3.FriendData = new Dictionary<string, FriendData>();
		ac3.FriendData["facebook"] = new FriendData();
		ac3.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac3.FriendData[ "facebook" ].Name = "Dragon 3";
		ac3.SetDisplayName("Dragon Test 3");
		ac3.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ac3.PublicData.StarCounts = new Dictionary<string, int>();
		ac3.PublicData.StarCounts[ "main"] = 0;
		ScoreRecord score3 = new ScoreRecord();
		score3.Score = 4250;
		ScoreRecord[] records3 = new ScoreRecord[1];
		records3 [0] = score3;
		ac3.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records3 );
		ac3.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records3 );
		tempFriendsList.Add ( ac3 );
		
		Account ac4 = new Account();
		ac4.SetId("Dragon");
		ac4.PrivateData = new PrivatePlayerState();
		ac4.PublicData.CurrentMilestoneIndex = 1;
		ac4.PublicData.CurrentQuestIndex = 0;
		ac4.FriendData = new Dictionary<string, FriendData>();
		ac4.FriendData["facebook"] = new FriendData();
		ac4.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac4.FriendData[ "facebook" ].Name = "Dragon 4";
		ac4.SetDisplayName("Dragon Test 4");
		ac4.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ScoreRecord score4 = new ScoreRecord();
		score4.Score = 500;
		ScoreRecord[] records4 = new ScoreRecord[1];
		records4 [0] = score4;
		ac4.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records4 );
		ac4.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records4 );
		tempFriendsList.Add ( ac4 );
		
		Account ac5 = new Account();
		ac5.SetId("Dragon");
		ac5.PrivateData = new PrivatePlayerState();
		ac5.PublicData.CurrentMilestoneIndex = 1;
		ac5.PublicData.CurrentQuestIndex = 0;
		ac5.FriendData = new Dictionary<string, FriendData>();
		ac5.FriendData["facebook"] = new FriendData();
		ac5.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac5.FriendData[ "facebook" ].Name = "Dragon 5";
		ac5.SetDisplayName("Dragon Test 5");
		ac5.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ScoreRecord score5 = new ScoreRecord();
		score5.Score = 1500;
		ScoreRecord[] records5 = new ScoreRecord[1];
		records5 [0] = score5;
		ac5.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records5 );
		ac5.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records5 );
		tempFriendsList.Add ( ac5 );
		
		// Stubs six, seven and eight reuse stub five's friend name and display name, so display
		// names do not always identify stubs either. Stubs nine to eighteen keep the friend name
		// "Dragon 5" but get their own display numbers.
		Account ac6 = new Account();
		ac6.SetId("Dragon");
		ac6.PrivateData = new PrivatePlayerState();
		ac6.PublicData.CurrentMilestoneIndex = 1;
		ac6.PublicData.CurrentQuestIndex = 0;
		ac6.FriendData = new Dictionary<string, FriendData>();
		ac6.FriendData["facebook"] = new FriendData();
		ac6.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac6.FriendData[ "facebook" ].Name = "Dragon 5";
		ac6.SetDisplayName("Dragon Test 5");
		ac6.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ScoreRecord score6 = new ScoreRecord();
		score6.Score = 1500;
		ScoreRecord[] records6 = new ScoreRecord[1];
		records6 [0] = score6;
		ac6.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records6 );
		ac6.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records6 );
		tempFriendsList.Add ( ac6 );
		
		Account ac7 = new Account();
		ac7.SetId("Dragon");
		ac7.PrivateData = new PrivatePlayerState();
		ac7.PublicData.CurrentMilestoneIndex = 1;
		ac7.PublicData.CurrentQuestIndex = 0;
		ac7.FriendData = new Dictionary<string, FriendData>();
		ac7.FriendData["facebook"] = new FriendData();
		ac7.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac7.FriendData[ "facebook" ].Name = "Dragon 5";
		ac7.SetDisplayName("Dragon Test 5");
		ac7.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ScoreRecord score7 = new ScoreRecord();
		score7.Score = 1500;
		ScoreRecord[] records7 = new ScoreRecord[1];
		records7 [0] = score7;
		ac7.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records7 );
		ac7.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records7 );
		tempFriendsList.Add ( ac7 );
		
		Account ac8 = new Account();
		ac8.SetId("Dragon");
		ac8.PrivateData = new PrivatePlayerState();
		ac8.PublicData.CurrentMilestoneIndex = 1;
		ac8.PublicData.CurrentQuestIndex = 0;
		ac8.FriendData = new Dictionary<string, FriendData>();
		ac8.FriendData["facebook"] = new FriendData();
		ac8.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac8.FriendData[ "facebook" ].Name = "Dragon 5";
		ac8.SetDisplayName("Dragon Test 5");
		ac8.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ScoreRecord score8 = new ScoreRecord();
		score8.Score = 1500;
		ScoreRecord[] records8 = new ScoreRecord[1];
		records8 [0] = score8;
		ac8.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records8 );
		ac8.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records8 );
		// Stub eight also scores level "1-10", and stub nine below adds "1-9", beyond the first
		// two levels most stubs share.
		ac8.PublicData.LevelScores[ "1-10" ] = new ScoreRecordSet( "1-10", records8 );
		tempFriendsList.Add ( ac8 );
		
		Account ac9 = new Account();
		ac9.SetId("Dragon");
		ac9.PrivateData = new PrivatePlayerState();
		ac9.PublicData.CurrentMilestoneIndex = 1;
		ac9.PublicData.CurrentQuestIndex = 0;
		ac9.FriendData = new Dictionary<string, FriendData>();
		ac9.FriendData["facebook"] = new FriendData();
		ac9.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac9.FriendData[ "facebook" ].Name = "Dragon 5";
		ac9.SetDisplayName("Dragon Test 9");
		ac9.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ScoreRecord score9 = new ScoreRecord();
		score9.Score = 1500;
		ScoreRecord[] records9 = new ScoreRecord[1];
		records9 [0] = score9;
		ac9.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records9 );
		ac9.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records9 );
		ac9.PublicData.LevelScores[ "1-9" ] = new ScoreRecordSet( "1-9", records9 );
		tempFriendsList.Add ( ac9 );
		
		Account ac10 = new Account();
		ac10.SetId("Dragon");
		ac10.PrivateData = new PrivatePlayerState();
		ac10.PublicData.CurrentMilestoneIndex = 1;
		ac10.PublicData.CurrentQuestIndex = 0;
		ac10.FriendData = new Dictionary<string, FriendData>();
		ac10.FriendData["facebook"] = new FriendData();
		ac10.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac10.FriendData[ "facebook" ].Name = "Dragon 5";
		ac10.SetDisplayName("Dragon Test 10");
		ac10.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ScoreRecord score10 = new ScoreRecord();
		score10.Score = 1500;
		ScoreRecord[] records10 = new ScoreRecord[1];
		records10 [0] = score10;
		ac10.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records10 );
		// Stub ten has "1-1" and "1-8" but, unlike every other stub, no "1-2" entry.
		ac10.PublicData.LevelScores[ "1-8" ] = new ScoreRecordSet( "1-8", records10 );
		tempFriendsList.Add ( ac10 );
		
		Account ac11 = new Account();
		ac11.SetId("Dragon");
		ac11.PrivateData = new PrivatePlayerState();
		ac11.PublicData.CurrentMilestoneIndex = 1;
		ac11.PublicData.CurrentQuestIndex = 0;
		ac11.FriendData = new Dictionary<string, FriendData>();
		ac11.FriendData["facebook"] = new FriendData();
		ac11.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac11.FriendData[ "facebook" ].Name = "Dragon 5";
		ac11.SetDisplayName("Dragon Test 11");
		ac11.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ScoreRecord score11 = new ScoreRecord();
		score11.Score = 1500;
		ScoreRecord[] records11 = new ScoreRecord[1];
		records11 [0] = score11;
		ac11.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records11 );
		ac11.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records11 );
		tempFriendsList.Add ( ac11 );
		
		Account ac12 = new Account();
		ac12.SetId("Dragon");
		ac12.PrivateData = new PrivatePlayerState();
		ac12.PublicData.CurrentMilestoneIndex = 1;
		ac12.PublicData.CurrentQuestIndex = 0;
		ac12.FriendData = new Dictionary<string, FriendData>();
		ac12.FriendData["facebook"] = new FriendData();
		ac12.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac12.FriendData[ "facebook" ].Name = "Dragon 5";
		ac12.SetDisplayName("Dragon Test 12");
		ac12.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ScoreRecord score12 = new ScoreRecord();
		score12.Score = 1500;
		ScoreRecord[] records12 = new ScoreRecord[1];
		records12 [0] = score12;
		ac12.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records12 );
		ac12.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records12 );
		tempFriendsList.Add ( ac12 );
		
		Account ac13 = new Account();
		ac13.SetId("Dragon");
		ac13.PrivateData = new PrivatePlayerState();
		ac13.PublicData.CurrentMilestoneIndex = 1;
		ac13.PublicData.CurrentQuestIndex = 0;
		ac13.FriendData = new Dictionary<string, FriendData>();
		ac13.FriendData["facebook"] = new FriendData();
		ac13.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac13.FriendData[ "facebook" ].Name = "Dragon 5";
		ac13.SetDisplayName("Dragon Test 13");
		ac13.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ScoreRecord score13 = new ScoreRecord();
		score13.Score = 1500;
		ScoreRecord[] records13 = new ScoreRecord[1];
		records13 [0] = score13;
		ac13.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records13 );
		ac13.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records13 );
		tempFriendsList.Add ( ac13 );
		
		Account ac14 = new Account();
		ac14.SetId("Dragon");
		ac14.PrivateData = new PrivatePlayerState();
		ac14.PublicData.CurrentMilestoneIndex = 1;
		ac14.PublicData.CurrentQuestIndex = 0;
		ac14.FriendData = new Dictionary<string, FriendData>();
		ac14.FriendData["facebook"] = new FriendData();
		ac14.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac14.FriendData[ "facebook" ].Name = "Dragon 5";
		ac14.SetDisplayName("Dragon Test 14");
		ac14.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ScoreRecord score14 = new ScoreRecord();
		score14.Score = 1500;
		ScoreRecord[] records14 = new ScoreRecord[1];
		records14 [0] = score14;
		ac14.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records14 );
		ac14.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records14 );
		tempFriendsList.Add ( ac14 );
		
		Account ac15 = new Account();
		ac15.SetId("Dragon");
		ac15.PrivateData = new PrivatePlayerState();
		ac15.PublicData.CurrentMilestoneIndex = 1;
		ac15.PublicData.CurrentQuestIndex = 0;
		ac15.FriendData = new Dictionary<string, FriendData>();
		ac15.FriendData["facebook"] = new FriendData();
		ac15.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac15.FriendData[ "facebook" ].Name = "Dragon 5";
		ac15.SetDisplayName("Dragon Test 15");
		ac15.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ScoreRecord score15 = new ScoreRecord();
		score15.Score = 1500;
		ScoreRecord[] records15 = new ScoreRecord[1];
		records15 [0] = score15;
		ac15.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records15 );
		ac15.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records15 );
		tempFriendsList.Add ( ac15 );
		
		Account ac16 = new Account();
		ac16.SetId("Dragon");
		ac16.PrivateData = new PrivatePlayerState();
		ac16.PublicData.CurrentMilestoneIndex = 1;
		ac16.PublicData.CurrentQuestIndex = 0;
		ac16.FriendData = new Dictionary<string, FriendData>();
		ac16.FriendData["facebook"] = new FriendData();
		ac16.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac16.FriendData[ "facebook" ].Name = "Dragon 5";
		ac16.SetDisplayName("Dragon Test 16");
		ac16.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ScoreRecord score16 = new ScoreRecord();
		score16.Score = 1500;
		ScoreRecord[] records16 = new ScoreRecord[1];
		records16 [0] = score16;
		ac16.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records16 );
		ac16.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records16 );
		tempFriendsList.Add ( ac16 );
		
		Account ac17 = new Account();
		ac17.SetId("Dragon");
		ac17.PrivateData = new PrivatePlayerState();
		ac17.PublicData.CurrentMilestoneIndex = 1;
		ac17.PublicData.CurrentQuestIndex = 0;
		ac17.FriendData = new Dictionary<string, FriendData>();
		ac17.FriendData["facebook"] = new FriendData();
		ac17.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac17.FriendData[ "facebook" ].Name = "Dragon 5";
		ac17.SetDisplayName("Dragon Test 17");
		ac17.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ScoreRecord score17 = new ScoreRecord();
		score17.Score = 1500;
		ScoreRecord[] records17 = new ScoreRecord[1];
		records17 [0] = score17;
		ac17.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records17 );
		ac17.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records17 );
		// Stub seventeen covers levels "1-1" to "1-6", and stub eighteen below covers "1-1" to
		// "1-8" with a score of 0.
		ac17.PublicData.LevelScores[ "1-3" ] = new ScoreRecordSet( "1-3", records17 );
		ac17.PublicData.LevelScores[ "1-4" ] = new ScoreRecordSet( "1-4", records17 );
		ac17.PublicData.LevelScores[ "1-5" ] = new ScoreRecordSet( "1-5", records17 );
		ac17.PublicData.LevelScores[ "1-6" ] = new ScoreRecordSet( "1-6", records17 );
		tempFriendsList.Add ( ac17 );
		
		Account ac18 = new Account();
		ac18.SetId("Dragon");
		ac18.PrivateData = new PrivatePlayerState();
		ac18.PublicData.CurrentMilestoneIndex = 1;
		ac18.PublicData.CurrentQuestIndex = 0;
		ac18.FriendData = new Dictionary<string, FriendData>();
		ac18.FriendData["facebook"] = new FriendData();
		ac18.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac18.FriendData[ "facebook" ].Name = "Dragon 5";
		ac18.SetDisplayName("Dragon Test 18");
		ac18.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ScoreRecord score18 = new ScoreRecord();
		score18.Score = 0;
		ScoreRecord[] records18 = new ScoreRecord[1];
		records18 [0] = score18;
		ac18.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records18 );
		ac18.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records18 );
		ac18.PublicData.LevelScores[ "1-3" ] = new ScoreRecordSet( "1-3", records18 );
		ac18.PublicData.LevelScores[ "1-4" ] = new ScoreRecordSet( "1-4", records18 );
		ac18.PublicData.LevelScores[ "1-5" ] = new ScoreRecordSet( "1-5", records18 );
		ac18.PublicData.LevelScores[ "1-6" ] = new ScoreRecordSet( "1-6", records18 );
		ac18.PublicData.LevelScores[ "1-7" ] = new ScoreRecordSet( "1-7", records18 );
		ac18.PublicData.LevelScores[ "1-8" ] = new ScoreRecordSet( "1-8", records18 );
		tempFriendsList.Add ( ac18 );
		
		// Stubs nineteen to twenty-two repeat stub four's friend name and display name, each with
		// a score of 0 on levels "1-1" and "1-2".
		Account ac19 = new Account();
		ac19.SetId("Dragon");
		ac19.PrivateData = new PrivatePlayerState();
		ac19.PublicData.CurrentMilestoneIndex = 1;
		ac19.PublicData.CurrentQuestIndex = 0;
		ac19.FriendData = new Dictionary<string, FriendData>();
		ac19.FriendData["facebook"] = new FriendData();
		ac19.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac19.FriendData[ "facebook" ].Name = "Dragon 4";
		ac19.SetDisplayName("Dragon Test 4");
		ac19.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ScoreRecord score19 = new ScoreRecord();
		score19.Score = 0;
		ScoreRecord[] records19 = new ScoreRecord[1];
		records19 [0] = score19;
		ac19.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records19 );
		ac19.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records19 );
		tempFriendsList.Add ( ac19 );
		
		Account ac20 = new Account();
		ac20.SetId("Dragon");
		ac20.PrivateData = new PrivatePlayerState();
		ac20.PublicData.CurrentMilestoneIndex = 1;
		ac20.PublicData.CurrentQuestIndex = 0;
		ac20.FriendData = new Dictionary<string, FriendData>();
		ac20.FriendData["facebook"] = new FriendData();
		ac20.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac20.FriendData[ "facebook" ].Name = "Dragon 4";
		ac20.SetDisplayName("Dragon Test 4");
		ac20.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ScoreRecord score20 = new ScoreRecord();
		score20.Score = 0;
		ScoreRecord[] records20 = new ScoreRecord[1];
		records20 [0] = score20;
		ac20.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records20 );
		ac20.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records20 );
		tempFriendsList.Add ( ac20 );
		
		Account ac21 = new Account();
		ac21.SetId("Dragon");
		ac21.PrivateData = new PrivatePlayerState();
		ac21.PublicData.CurrentMilestoneIndex = 1;
		ac21.PublicData.CurrentQuestIndex = 0;
		ac21.FriendData = new Dictionary<string, FriendData>();
		ac21.FriendData["facebook"] = new FriendData();
		ac21.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac21.FriendData[ "facebook" ].Name = "Dragon 4";
		ac21.SetDisplayName("Dragon Test 4");
		ac21.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ScoreRecord score21 = new ScoreRecord();
		score21.Score = 0;
		ScoreRecord[] records21 = new ScoreRecord[1];
		records21 [0] = score21;
		ac21.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records21 );
		ac21.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records21 );
		tempFriendsList.Add ( ac21 );
		
		Account ac22 = new Account();
		ac22.SetId("Dragon");
		ac22.PrivateData = new PrivatePlayerState();
		ac22.PublicData.CurrentMilestoneIndex = 1;
		ac22.PublicData.CurrentQuestIndex = 0;
		ac22.FriendData = new Dictionary<string, FriendData>();
		ac22.FriendData["facebook"] = new FriendData();
		ac22.FriendData[ "facebook" ].Picture = "http://graph.facebook.com/DragonAcademy/picture?type=normal";
		ac22.FriendData[ "facebook" ].Name = "Dragon 4";
		ac22.SetDisplayName("Dragon Test 4");
		ac22.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
		ScoreRecord score22 = new ScoreRecord();
		score22.Score = 0;
		ScoreRecord[] records22 = new ScoreRecord[1];
		records22 [0] = score22;
		ac22.PublicData.LevelScores[ "1-1" ] = new ScoreRecordSet( "1-1", records22 );
		ac22.PublicData.LevelScores[ "1-2" ] = new ScoreRecordSet( "1-2", records22 );
		tempFriendsList.Add ( ac22 );
		
		if ( milestone != null ) {
			foreach ( Account stubAccount in tempFriendsList ) {
				// With sameLevelOnly false, all twenty-two stubs are appended in creation order,
				// whatever onlyDistantFriends says.
				if ( sameLevelOnly ) {
					if ( onlyDistantFriends )  {
						// The distant check ignores whether the stub's milestone matches. Every
						// stub has quest index 0, so IsValidDistantFriend admits a stub only when
						// the milestone's quest index is negative.
						if ( IsValidDistantFriend(stubAccount, milestone)) {
							friendsList.Add ( stubAccount );
						}
					}
					else if ( stubAccount.PublicData.GetCurrentMilestone(QuestUtils.CurrentCampaign) == milestone ) {
						friendsList.Add ( stubAccount );
					}
				}
				else {
					friendsList.Add ( stubAccount );
				}
			}
		}
		else {
			// The caller's list is not modified here, so the caller must use the returned list.
			friendsList = tempFriendsList;	
		}
		
		return friendsList;
	}
	
	/// <summary>
	/// True only when the account's quest index is strictly greater than the milestone's quest
	/// index: QuestIndex 2 against an account index of 3 gives true, and 3 against 3 gives false. A
	/// null milestone throws NullReferenceException.
	/// </summary>
	public static bool IsValidDistantFriend ( Account account, Milestone milestone ) {
		return (milestone.Quest.QuestIndex < account.PublicData.CurrentQuestIndex);
	}
	
	/// <summary>
	/// Splits the query on '&amp;' into parts and each part on '=', then URL-unescapes both halves.
	/// For "a=1&amp;b=x%20y&amp;flag" the result is {a: "1", b: "x y"}: flag has no '=' and is
	/// skipped, as is any part with more than one '=', such as "c=1=2". An empty string gives an
	/// empty dictionary, a null query throws, and a leading '?' stays part of the first key.
	/// </summary>
	public static Dictionary<string, string> ParseQueryString ( string query ) {
		Dictionary<string, string> dict = new Dictionary<string, string>();
		string[] tokens = query.Split( new char[] { '&' } );
		for ( int i = 0; i < tokens.Length; i++ ) {
			string[] pair = tokens[i].Split ( new char[] { '=' } );
			if ( pair.Length == 2 ) {
				string key = WWW.UnEscapeURL( pair[0] );
				string val = WWW.UnEscapeURL( pair[1] );
				// Add throws ArgumentException when a key repeats after unescaping, so "a=1&a=2"
				// fails instead of keeping either value.
				dict.Add ( key, val );
			}
		}
		
		return dict;
	}
}
