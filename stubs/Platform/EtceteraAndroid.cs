// Stand-in for Prime31 Etcetera's Android review prompt (outside library, native dialog): it counts the launches it is
// told of, kept in PlayerPrefs as the plugin keeps them on the device, and shows the rate prompt as an alert
// (EtceteraAccess) once enough launches and hours have passed.
using System;
using System.Globalization;
using UnityEngine;

public static class EtceteraAndroid
{
    const string LaunchesKey = "etcetera.review.launches", FirstKey = "etcetera.review.first", LastKey = "etcetera.review.last";

    public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore)
    {
        double now = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalHours;
        int launches = PlayerPrefs.GetInt(LaunchesKey, 0) + 1;
        PlayerPrefs.SetInt(LaunchesKey, launches);
        if (!PlayerPrefs.HasKey(FirstKey)) PlayerPrefs.SetString(FirstKey, now.ToString("R", CultureInfo.InvariantCulture));
        double first = double.Parse(PlayerPrefs.GetString(FirstKey), CultureInfo.InvariantCulture);
        double last = PlayerPrefs.HasKey(LastKey) ? double.Parse(PlayerPrefs.GetString(LastKey), CultureInfo.InvariantCulture) : double.NegativeInfinity;
        if (launches < launchesUntilPrompt || now - first < hoursUntilFirstPrompt || now - last < hoursBetweenPrompts) return;
        PlayerPrefs.SetString(LastKey, now.ToString("R", CultureInfo.InvariantCulture));
        EtceteraAccess.ShowAlert(title, message, isAmazonAppStore ? "Rate on Amazon" : "Rate on Google Play");
    }
}
