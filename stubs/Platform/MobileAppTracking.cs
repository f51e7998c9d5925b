// Stand-in for the MobileAppTracking (MAT) attribution plugin (outside library; no network here): it keeps the
// ids it is given and the events it is asked to track.
using System.Collections.Generic;

public static class MobileAppTracking
{
    public static string AdvertiserId { get; private set; }
    public static string ConversionKey { get; private set; }
    public static string UserId { get; private set; }

    // "install", "update", "registration", "purchase <value>", in order.
    public static readonly List<string> Events = new List<string>();

    public static void Init(string advertiserId, string conversionKey)
    {
        AdvertiserId = advertiserId;
        ConversionKey = conversionKey;
    }

    public static void SetUserId(string userId) { UserId = userId; }
    public static void TrackInstall() { Events.Add("install"); }
    public static void TrackUpdate() { Events.Add("update"); }
    public static void TrackRegistration() { Events.Add("registration"); }
    public static void TrackPurchase(float value) { Events.Add("purchase " + value); }
}
