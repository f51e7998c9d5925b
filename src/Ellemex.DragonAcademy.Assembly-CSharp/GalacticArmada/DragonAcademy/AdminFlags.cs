/*
 * Reports whether a named debug flag is listed on the AdminFlags component of the game controller
 * object. Every check returns false when the active build config turns admin flags off.
 */
using UnityEngine;
using System.Linq;

public class AdminFlags : MonoBehaviour
{
    public const string FREE_IAP                    = "adminFlagFreeIap";
    public const string LEVEL_SKIPPING              = "adminFlagLevelSkipping";
    public const string FAKE_FACEBOOK_FRIENDS       = "adminFlagFakeFacebookFriends";
    public const string VERBOSE_LOGGING             = "adminFlagVerboseLogging";
    public const string UNLOCK_EPISODE_SELECT       = "unlockEpisodeSelect";
    public const string USE_LOCAL_DATA_ONLY         = "useLocalDataOnly";

    private static AdminFlags s_instance = null;

    public string[] Flags = new string[0];
    
    public static bool IsSet(string flag)
    {
        // Looked up lazily, and tried again on each call until it is found.
        if (s_instance == null)
        {
            s_instance = DragonAcademyController.Instance.gameObject.GetComponent<AdminFlags>();
        }

        if (s_instance == null || !BuildConfig.ActiveConfig.AdminFlags)
        {
            return false;
        }

        // Exact, case-sensitive match against the list set in the inspector.
        return (s_instance.Flags != null && s_instance.Flags.Contains(flag));
    }
}
