// Stand-in for the native dialogs plugin (Prime31 Etcetera, outside library): alerts, web pages and mails are kept
// and written to the log; the host answers an alert with PressAlertButton.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class EtceteraAccess
{
    public sealed class Mail
    {
        public string To, Subject, Body;
        public bool IsHtml;
    }

    public static event Action<string> AlertButtonClicked;

    // Alerts shown and not yet answered: title, message and button label.
    public static readonly List<string[]> Alerts = new List<string[]>();
    public static readonly List<string> WebPages = new List<string>();
    public static readonly List<Mail> Mails = new List<Mail>();

    public static void ShowAlert(string title, string message, string button)
    {
        Alerts.Add(new[] { title, message, button });
        Debug.Log("alert " + title + ": " + message + " [" + button + "]");
    }

    // The player pressed a button of the oldest alert.
    public static void PressAlertButton(string button)
    {
        if (Alerts.Count > 0) Alerts.RemoveAt(0);
        AlertButtonClicked?.Invoke(button);
    }

    public static void ShowWebPage(string url)
    {
        WebPages.Add(url);
        Debug.Log("web page " + url);
    }

    // A mail composer is at hand: ShowMailComposer keeps the mail.
    public static bool IsEmailAvailable() { return true; }

    public static void ShowMailComposer(string toAddress, string subject, string body, bool isHTML)
    {
        Mails.Add(new Mail { To = toAddress, Subject = subject, Body = body, IsHtml = isHTML });
        Debug.Log("mail to " + toAddress + ": " + subject);
    }
}
