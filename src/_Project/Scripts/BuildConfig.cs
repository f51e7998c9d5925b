using System.Collections.Generic;
using UnityEngine;
using ClientSDK.Utils;

/// <summary>
/// The servers and keys of each build environment, read from the Config/BuildConfig data file.
/// DragonAcademyController picks the environment (an inspector setting) in its Awake.
/// </summary>
public static class BuildConfig
{
    public enum BuildEnvironment
    {
        DEVELOPMENT,
        STAGING,
        PRODUCTION
    }

    public class ConfigEntry
    {
        public string ApiServer;
        public string AssetServer;
        public string MetricsUrl;
        public string MixpanelId;
        public string MobileAppTrackingAdvertiserId;
        public string MobileAppTrackingConversionKey;
        public string EncryptionKey;

        /// <summary>
        /// Whether this environment honours the AdminFlags set on the app's root object.
        /// </summary>
        public bool AdminFlags;
    }

    private const string CONFIG_RESOURCE = "Config/BuildConfig";

    private static Dictionary<BuildEnvironment, ConfigEntry> s_configs;

    public static BuildEnvironment ActiveEnvironment { get; set; }

    public static ConfigEntry ActiveConfig
    {
        get
        {
            if (s_configs == null)
            {
                TextAsset configTxt = (TextAsset)Resources.Load(CONFIG_RESOURCE, typeof(TextAsset));
                s_configs = Json.GetObjectFromJson<Dictionary<BuildEnvironment, ConfigEntry>>(configTxt.text);
            }
            return s_configs[ActiveEnvironment];
        }
    }
}
