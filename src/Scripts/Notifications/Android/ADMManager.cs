/*
 * Bridges Unity to a Java ADM push plugin. Init caches the current Android activity and the plugin
 * class, and passes this GameObject's name to the plugin's init. Register, Unregister and
 * IsRegistered call static plugin methods with that activity. The private On methods are reached
 * only by message to this GameObject and forward to the static events. Each event starts with an
 * empty handler, so raising it needs no null check.
 */
using UnityEngine;
using System;
using System.Collections;

public class AdmManager : MonoBehaviour
{
	public bool AutoInit;

	private AndroidJavaClass _ajc;
	private AndroidJavaObject _ca;

	private static AdmManager _instance;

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
		Debug.Log("ADM1");
		AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		Debug.Log("ADM2");
		_ca = jclass.GetStatic<AndroidJavaObject>("currentActivity");
		Debug.Log("ADM3");
		_ajc = new AndroidJavaClass("com.fentario.unity.plugins.push.adm.ADMManager");
		Debug.Log("ADM4");

		_ajc.CallStatic("init", name);
		Debug.Log("ADM5");
	}

	public void Register()
	{
		Debug.Log("Register");
		_ajc.CallStatic("register", _ca);
	}

	public void Unregister()
	{
		_ajc.CallStatic("unregister", _ca);
	}

	/// <summary>
	/// Always true, so PushRegistrar chooses ADM whenever GCM reports no support.
	/// </summary>
	public bool IsSupported()
	{
		return true;
	}

	public bool IsRegistered()
	{
		return _ajc.CallStatic<bool>("isRegistered", _ca);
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

	public static AdmManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (AdmManager)FindObjectOfType(typeof(AdmManager));
				// Init runs once, on the first access that finds the object.
				_instance.Init();
			}
			return _instance;
		}
	}
}
