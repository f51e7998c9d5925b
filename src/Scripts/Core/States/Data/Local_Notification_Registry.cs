/*
 * Schedules the game's Android local notifications and keeps a persisted log of when each one is
 * due. Each Schedule method builds its text and calls the public AddNotification. That method
 * cancels any earlier notification with the same id, schedules through
 * AndroidLocalNotificationManager, and records the due time in ticks under the enum name in
 * LocalStorage. GetSentNotifications returns the names whose time has passed, in due order, and
 * drops them from the stored log.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LocalNotificationRegistry
{
    private const string TITLE = "Dragon Academy";
    /// <summary>
    /// Members are cast to int as platform notification ids and their names are the log keys, so
    /// reordering members changes which id Cancel targets.
    /// </summary>
    public enum LocalNotifications
    {
        NONE,
        D1,
        D2,
        D3,
        D4,
        D5,
        D6,
        D7,
        D2_RE,
        D4_RE,
        D7_RE,
        Daily,
        BiWeekly,
        Lives
    }

    private const string LOG_KEY = "LocalNotificationLogKey";
    /// <summary>
    /// Lazily loaded by GetPendingNotifs and shared by logging and reading; it maps an enum name to
    /// a due time in DateTime ticks.
    /// </summary>
    private static Dictionary<string, long> _pendingNotifications;
	
	public static void ScheduleLives()
	{
        // With no account or private data, nothing is scheduled or cancelled.
        if(Account.Instance == null || Account.Instance.PrivateData == null)
        {
            return;
        }

        // At or above the maximum lives, any pending lives reminder is cancelled instead.
        if(Account.Instance.PrivateData.Lives >= PrivatePlayerState.MAX_LIVES)
        {
            CancelNotification(LocalNotifications.Lives);
            return;
        }

        int time = Account.Instance.PrivateData.LifeRechargeTimeRemaining;
        // Example: with a maximum of 5 and 2 lives, the count is 2, so two intervals are added to
        // the time until the next life. That is the moment the fifth life arrives. A count of zero
        // adds nothing.
        int numNotifications = PrivatePlayerState.MAX_LIVES - Account.Instance.PrivateData.Lives - 1; //schedule for one time when lives first hit max
        for(int i = 0; i < numNotifications; ++i)
        {
            time += PrivatePlayerState.LIFE_RECHARGE_INTERVAL; //lives refresh every LIFE_RECHARGE_INTERVAL seconds
        }

        AddNotification((int)LocalNotifications.Lives, TITLE, "You now have a full set of lives! Ready to play again?", DateTime.Now.AddSeconds(time), true);
    }

	public static void ScheduleNewUserDailies ()
	{
		AddNotification ((int)LocalNotifications.D1, TITLE, "Don't be late for your first day of Dragon Academy!", DateTime.Now.AddDays (1), true);

        string dragonName = GetCurrentDragonName("Your dragon");
        // Only these two names get female pronouns. The fallback name counts as male.
        bool isFemale = dragonName == "Emma" || dragonName == "Thunderlina";

		AddNotification ((int)LocalNotifications.D2, TITLE, dragonName + " is hungry. Feed " + (isFemale ? "her" : "him") + " matching runes and power up " + (isFemale ? "her" : "his") + " ancient Dragon Powers.", DateTime.Now.AddDays (2), true);

        // A lower-case fallback is used here because the name falls mid-sentence.
        dragonName = GetCurrentDragonName("your dragon");
        AddNotification((int)LocalNotifications.D3, TITLE, "Feed " + dragonName + " to help " + (isFemale ? "her" : "him") + " grow big and strong!", DateTime.Now.AddDays(3), true);
		AddNotification ((int)LocalNotifications.D4, TITLE, "The Wobblins are getting away with the eggs. Stop them!", DateTime.Now.AddDays (4), true);
		AddNotification ((int)LocalNotifications.D5, TITLE, "Each dragon has a unique power; experiment with them all!", DateTime.Now.AddDays (5), true);
		AddNotification ((int)LocalNotifications.D6, TITLE, "If you are stuck, try making special eggs and using your Dragon Powers!", DateTime.Now.AddDays (6), true);
		AddNotification ((int)LocalNotifications.D7, TITLE, "Make sure you explore the depths of the world; there are eggs in them thar hills.", DateTime.Now.AddDays (7), true);
	}
	
	public static void ScheduleRecaptures ()
	{
        string dragonStr = "Your dragons miss you!";     //assume they have multiple dragons
        string isStr = "They're";

        //special message in case they only have one dragon
        if (Account.Instance != null && Account.Instance.PrivateData.Dragons.Count == 1)
        {
            // A null fallback means that with no current dragon the plural text is kept.
            string name = GetCurrentDragonName(null);
            if (!string.IsNullOrEmpty(name))
            {
                dragonStr = name + " misses you!";
                if (name == "Emma")
                {
                    isStr = "She is";
                }
                else if (name == "Thunderlina")
                {
                    isStr = "She is";
                }
                else
                {
                    isStr = "He is";
                }
            }
        }

        //not bulletproof; we're assuming they play the game at least -once- in the next two days
        AddNotification((int)LocalNotifications.D2_RE, TITLE, dragonStr + " " + isStr + " so egg-cited about academics!", DateTime.Now.AddDays(2), true);

        AddNotification ((int)LocalNotifications.D4_RE, TITLE, "You can do it! If you're stuck, try using special eggs and your Dragon Powers.", DateTime.Now.AddDays (4), true);
		AddNotification ((int)LocalNotifications.D7_RE, TITLE, "There are rune-hungry dragons waiting for you at Dragon Academy!", DateTime.Now.AddDays (7), true);
	}

	public static void ScheduleDaily ()
	{
		AddNotification ((int)LocalNotifications.Daily, TITLE, "It's time to solve some puzzles - are you egg-cited?", DateTime.Now.AddDays (1), true);
	}
	
	public static void ScheduleBiWeekly ()
	{
        string dragonName = GetCurrentDragonName("Your dragon");
        // The reminder is due 14 days from now and replaces any earlier one of this type.
        AddNotification ((int)LocalNotifications.BiWeekly, TITLE, dragonName + " misses you. And is also hungry. Mostly hungry.", DateTime.Now.AddDays (14), true);
	}

    private static string GetCurrentDragonName(string fallback)
    {
        // With no account or no current dragon, the caller's fallback is returned.
        if(Account.Instance != null && Account.Instance.PrivateData.CurrentDragon != null)
        {
            return Account.Instance.PrivateData.CurrentDragon.Name;
        }

        return fallback;
    }

	/// <summary>
	/// The log entry is written even when replace is false. An id with no matching enum member is
	/// logged under its number as a string.
	/// </summary>
	public static void AddNotification (int id, string title, string message, DateTime scheduledFor, bool replace)
	{
		if (replace)
		{
			CancelNotification(id);
		}
		AddNotification(id, title, message, scheduledFor);
		LogNotification((LocalNotifications)id, scheduledFor);
	}
	
	public static List<string> GetSentNotifications()
	{
	    List<string> retval = new List<string>();
	    
	    _pendingNotifications = GetPendingNotifs();
	    
		// Insertion sort by due ticks, ascending. Each pair goes before the first strictly later
		// one, so ties keep the order they were read in. Example: {D1:300, D2:100, Daily:200}
		// gives D2, Daily, D1.
		List<KeyValuePair<string, long>> sortedList = new List<KeyValuePair<string,long>>();
		foreach (KeyValuePair<string, long> pair in _pendingNotifications)
		{
			if (sortedList.Count == 0)
			{
				sortedList.Add(pair);
			}
			else
			{
				int insertIndex = sortedList.Count;
				for (int i = 0; i < sortedList.Count; i++)
				{
					if (sortedList[i].Value > pair.Value)
					{
						insertIndex = i;
						break;
					}
				}
				
				if (insertIndex == sortedList.Count)
				{
					sortedList.Add(pair);
				}
				else
				{
					sortedList.Insert(insertIndex, pair);
				}
			}
		}

		foreach (KeyValuePair<string, long> pair in sortedList)
		{
			DateTime d = new DateTime(pair.Value);
			// Both sides are local times because the logged times come from DateTime.Now.
			if (DateTime.Now > d)
			{
				retval.Add(pair.Key);
			}
		}
			
		// Due entries are removed and the trimmed log is saved, so each name is reported once.
		foreach (string n in retval)
		{
			_pendingNotifications.Remove(n);
		}

		ClientSDK.Utils.LocalStorage.Instance.StoreObject(LOG_KEY, _pendingNotifications);

	    return retval;
	}
	
	private static void LogNotification (LocalNotifications type, DateTime scheduledFor)
	{
		_pendingNotifications = GetPendingNotifs();
		
		// A new time overwrites the old one, so the log holds at most one entry per type.
		if (_pendingNotifications.ContainsKey(type.ToString()))
		{
			_pendingNotifications[type.ToString()] = scheduledFor.Ticks;
		}
		else
		{
			_pendingNotifications.Add(type.ToString(), scheduledFor.Ticks);
		}

		ClientSDK.Utils.LocalStorage.Instance.StoreObject(LOG_KEY, _pendingNotifications);
	}

	private static Dictionary<string, long> GetPendingNotifs()
	{
		if (_pendingNotifications == null)
		{
            // A missing key, or a load that yields null, results in an empty dictionary.
            if (ClientSDK.Utils.LocalStorage.Instance.HasKey(LOG_KEY)) //save time if there's no key
            {
                _pendingNotifications = ClientSDK.Utils.LocalStorage.Instance.LoadObject<Dictionary<string, long>>(LOG_KEY);
            }
			
			if (_pendingNotifications == null)
			{
				_pendingNotifications = new Dictionary<string, long>();
			}
		}
		return _pendingNotifications;
	}

	/// <summary>
	/// Only does platform scheduling; cancelling and logging happen in the public overload.
	/// </summary>
	private static void AddNotification(int id, string title, string message, DateTime scheduledFor)
	{
		AndroidLocalNotificationManager.Instance.Schedule(id, title, message, scheduledFor);
	}
	
	/// <summary>
	/// Only the platform notification is cancelled; its log entry stays until its time passes.
	/// </summary>
	public static void CancelNotification(int id)
	{
		AndroidLocalNotificationManager.Instance.Cancel(id);
	}

	public static void CancelNotification(LocalNotifications notificationType)
	{
		CancelNotification((int)notificationType);
	}
}
