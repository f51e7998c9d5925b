/*
 * Wraps a Java local-notification plugin. Start runs Init, which caches the current activity and
 * the plugin class, and every public call passes that activity to a static plugin method. None of
 * the calls works before Start. The object survives scene loads, and Instance only finds it,
 * without creating or initialising it.
 */
using System;
using UnityEngine;

public class AndroidLocalNotificationManager : MonoBehaviour 
{
	private AndroidJavaClass _ajc;
	private AndroidJavaObject _ca;
	
	private static DateTime _unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	
	private static AndroidLocalNotificationManager _instance;
	
	public void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}
	
	public void Start()
	{
		Init();
	}
	
	public void Show(int notificationId, string title, string message)
	{
		_ajc.CallStatic("show", _ca, notificationId, title, message);
	}
	
	public void Schedule(int notificationId, string title, string message, DateTime time)
	{
		// The time is converted to UTC and sent as milliseconds since the Unix epoch; 1970-01-01
		// 00:00:01 UTC becomes 1000.
		_ajc.CallStatic("schedule", _ca, notificationId, title, message, (long)(time.ToUniversalTime() - _unixEpoch).TotalMilliseconds);
	}
	
	public void Cancel(int notificationId)
	{
		_ajc.CallStatic("cancel", _ca, notificationId);
	}
	
	public void ClearNotifications(int notificationId)
	{
		_ajc.CallStatic("clearNotifications", _ca);
	}
	
	private void Init()
	{
		AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		_ca = jclass.GetStatic<AndroidJavaObject>("currentActivity");
		_ajc = new AndroidJavaClass("com.fentario.unity.plugins.push.LocalNotificationManager");
	}
	
	public static AndroidLocalNotificationManager Instance
    {
        get
        {
			if (_instance == null)
			{
				_instance = (AndroidLocalNotificationManager)FindObjectOfType(typeof(AndroidLocalNotificationManager));
			}
			return _instance;
		}
	}
}
