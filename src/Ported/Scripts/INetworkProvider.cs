/*
 * Describes a network login provider: initialization, login and session refresh return call
 * objects, while authentication flags, identity fields and friend lists are exposed as properties,
 * alongside achievement progress and score reporting.
 */
using UnityEngine;
using System.Collections.Generic;
using ClientSDK.Renrevel;

public interface INetworkProvider
{
	
	//Properties--------------------------------------------------------
	
	ProviderType ProviderType { get; }
	
	ProviderEntry<FriendData> ProviderEntry { get; }
	
	/// <summary>
	/// Uid is settable, unlike the other identity fields.
	/// </summary>
	string Uid { get; set; }
	string AuthToken { get; }
	string DisplayName { get; }
	string Picture { get; }
	string InternalUid { get; }
	
	List<FriendEntry> Friends { get; set; }
	List<FriendEntry> NonAppFriends { get; set; }
	
	
	
	//Public methods----------------------------------------------------
	
	ProviderCall Initialize();
	ProviderCall Login();
	ProviderCall RefreshSession();
	
	bool IsAuthenticating { get; set; }
	bool IsAuthenticated { get; set; }
	
	void Forget();
	
	ProfileCall GetProfile();
	
	void ReportProgress(AchievementSpec spec, int progress, bool unlocked);
	
	void ShowAchievements();
	
	void ReportScore(string boardId, int score);


	
}
