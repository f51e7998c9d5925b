/*
 * Bridges Unity to a Java GCM push plugin. Init caches the current activity and the plugin class,
 * then hands this GameObject's name, SenderId and ApiKey to the plugin. Register, Unregister, the
 * support and registration queries, and SendCloudMessage each call a static plugin method with the
 * activity. The private On methods forward messages sent to this GameObject to the static events,
 * which start with empty handlers so raising them needs no null check.
 */
using UnityEngine;
using System;
using System.Collections;

public class GcmManager : MonoBehaviour
{
	/// <summary>
	/// Read only by Init, so set these in the inspector before Instance is first accessed.
	/// </summary>
	public string SenderId;
	public string ApiKey;

	public bool AutoInit;

	private AndroidJavaClass _ajc;
	private AndroidJavaObject _ca;

	private static GcmManager _instance;

	public static event Action<string> RegistrationSucceeded = (val) =>
	{

	};
	public static event Action<string> RegistrationFailed = (val) =>
	{

	};
	public static event Action UnregistrationSucceeded = () =>
	{

	};
	public static event Action<string> UnregistrationFailed = (val) =>
	{

	};
	public static event Action<string> Error = (val) =>
	{

	};
	public static event Action<Hashtable> MessageReceived = (val) =>
	{

	};

	public void Awake()
	{
		if (AutoInit)
		{
		}
	}

	public void Init()
	{
		AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		_ca = jclass.GetStatic<AndroidJavaObject>("currentActivity");
		_ajc = new AndroidJavaClass("com.fentario.unity.plugins.push.gcm.GCMManager");

		_ajc.CallStatic("init", name, SenderId, ApiKey);
	}

	/// <summary>
	/// Registers for GCM with your provided SenderId.
	/// </summary>
	public void Register()
	{
		_ajc.CallStatic("register", _ca);
	}

	/// <summary>
	/// Unregisters for GCM.
	/// </summary>
	public void Unregister()
	{
		_ajc.CallStatic("unregister", _ca);
	}

	/// <summary>
	/// Returns true if device is supported.
	/// </summary>
	/// <returns></returns>
	public bool IsSupported()
	{
		// Unlike ADM, support is asked of the plugin, which needs Init to have run; Instance makes
		// sure of that.
		return _ajc.CallStatic<bool>("isSupported", _ca);
	}

	/// <summary>
	/// Returns true if device is registered.
	/// </summary>
	/// <returns></returns>
	public bool IsRegistered()
	{
		return _ajc.CallStatic<bool>("isRegistered", _ca);
	}

	/// <summary>
	/// Sends a message to yourelf. Useful for testing.
	/// </summary>
	/// <param name="message"></param>
	public void SendCloudMessage(string message)
	{
		_ajc.CallStatic("sendMessage", _ca, message);
	}

	void OnRegistrationSucceeded(string reg)
	{
		RegistrationSucceeded(reg);
	}

	void OnRegistrationFailed(string error)
	{
		RegistrationFailed(error);
	}

	void OnUnregistrationSucceeded()
	{
		UnregistrationSucceeded();
	}

	void OnUnregistrationFailed(string error)
	{
		UnregistrationFailed(error);
	}

	void OnError(string error)
	{
		Error(error);
	}

	void OnMessageReceived(string message)
	{
		Debug.Log(message);
		// The raw string is parsed as JSON into a Hashtable before subscribers see it.
		MessageReceived(JsonFx.Json.JsonReader.Deserialize<Hashtable>(message));
	}

	public static GcmManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (GcmManager)FindObjectOfType(typeof(GcmManager));
				// Init runs once, on the first access that finds the object.
				_instance.Init();
			}
			return _instance;
		}
	}
}
