// Stand-in for the game's ad plugin (outside library; no ad network here): it keeps what it is asked for and shows no ad.
using System;

public static class AdManager
{
    public enum BannerAdPosition { TOP, BOTTOM }

    public static bool BannerInitialized { get; private set; }
    public static BannerAdPosition BannerPosition { get; private set; }
    public static bool BannerEnabled { get; private set; }
    public static bool InterstitialInitialized { get; private set; }
    public static bool InterstitialEnabled { get; private set; }

    // The callbacks an interstitial would call when shown and when closed; none is shown here, so neither is called.
    static Action s_onInterstitialShown, s_onInterstitialClosed;

    public static void InitBannerAd(BannerAdPosition position)
    {
        BannerInitialized = true;
        BannerPosition = position;
    }

    public static void EnableBannerAd() { BannerEnabled = BannerInitialized; }

    public static void DisableBannerAd() { BannerEnabled = false; }

    public static void InitInterstitialAd(Action onShown, Action onClosed)
    {
        InterstitialInitialized = true;
        s_onInterstitialShown = onShown;
        s_onInterstitialClosed = onClosed;
    }

    public static void EnableInterstitialAd() { InterstitialEnabled = InterstitialInitialized; }
}
