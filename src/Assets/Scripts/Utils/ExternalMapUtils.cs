using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;

/// <summary>
/// Utility methods for determining what external map resources need to be downloaded, 
/// and retrieving those resources. Uses ExternalMapManifest.json to find which aseets need to be downloaded, 
/// and which final prefabs are associated with those assets.
/// </summary>
public class ExternalMapUtils : MonoBehaviour 
{
	public const string MANIFEST_RESOURCE_PATH = "Config/ExternalMapManifest";
	public const string PREFAB_RESOURCE_PATH = "External Resources/Maps/Prefabs/";
	public const string TEXTURE_RESOURCE_PATH = "External Resources/Maps/Textures/";
	private static ExternalMapUtils s_instance = null;
	
	private ExternalMapManifest _manifest = null;
	private List<string> _localMaps = null;

	/// <summary>
	/// Lazy singleton. It reuses a scene object named "External Map Utils" or creates one. Awake
	/// also assigns s_instance, so the last instance to wake wins.
	/// </summary>
	public static ExternalMapUtils Instance
	{
	  get
	  {
	    if (s_instance == null )
	    {
	      GameObject emu = GameObject.Find ("External Map Utils");
	      if( emu != null )
	      {
	        s_instance = emu.GetComponent<ExternalMapUtils>();
	      }
	      
	      if( s_instance == null )
	      {
	        GameObject follower = new GameObject( "External Map Utils" );
	        s_instance = follower.AddComponent<ExternalMapUtils>();
	      }
	    }
	    return s_instance;
	  }
	}	
	
	public void Awake ()
	{
		// Persists across scene loads, so the manifest and the local map cache are loaded once.
		GameObject.DontDestroyOnLoad (gameObject);
		LoadManifest();
		_localMaps = new List<string>();
    s_instance = this;
	}

/// <summary>
/// Assets that make up an external map are linked to one (or more?) final prefabs. We use this fact to determine which assets we need to download. 
/// We download one asset per every prefab, determined by a map lookup.
/// </summary>
	public void DownloadMaps()
	{
		// Keeps only the first prefab seen for each distinct asset, so shared assets download
		// once; {A:x, B:x, C:y} yields prefabs [A, C].
		List<string> assetsToGet = new List<string>();
		List<string> prefabsToAssets = new List<string>();
		foreach (KeyValuePair<string, string> pair in _manifest.PrefabMap)
		{
			if (!assetsToGet.Contains(pair.Value))
			{
				assetsToGet.Add(pair.Value);
				prefabsToAssets.Add(pair.Key);
			}
		}
		StartCoroutine(DownloadMapsCo(prefabsToAssets));
	}

	IEnumerator DownloadMapsCo(List<string> prefabsToAssets)
	{
		foreach (string prefab in prefabsToAssets)
		{
		  string bundleName = GetBundleNameForPrefab(prefab);
			// The cache key uses the resolved bundle name, which carries the "-LoRes" suffix on
			// low-res devices.
			if (!String.IsNullOrEmpty(bundleName) && !AssetBundles.Instance.IsCached(TEXTURE_RESOURCE_PATH + bundleName))
			{
				AsyncRoutine<Texture2D> gettingBundle = AssetBundles.Instance.GetMapPrefabTexture(prefab);
				yield return StartCoroutine(gettingBundle);
			}
			// Yields a frame between prefabs even when nothing needs downloading.
			yield return null;
		}
	}

	public bool HaveMapForQuest(Quest q)
	{
	  string bundleName = GetBundleNameForPrefab(q.MapPrefab);
    // Any prefab listed in the manifest counts as available, since it can be downloaded; otherwise
    // a bundled prefab must exist.
    if (!String.IsNullOrEmpty(bundleName))
		{
			return true;
		}
		return MapIsLocal(q);
	}
	
	public bool IsMapCached(Quest q)
	{
	  string bundleName = GetBundleNameForPrefab(q.MapPrefab);
	  if (!String.IsNullOrEmpty(bundleName))
		{
			return AssetBundles.Instance.IsCached(TEXTURE_RESOURCE_PATH + bundleName);
		}
		return MapIsLocal(q);
	}
	
	private bool MapIsLocal(Quest q)
	{
		// Only found maps are cached; a missing prefab is looked up again on every call.
		if (_localMaps.Contains(q.Id))
		{
			return true;
		}
		GameObject localMap = (GameObject)Resources.Load("Prefabs/Quests/Maps/" + q.MapPrefab, typeof(GameObject));
		if (localMap != null)
		{
			_localMaps.Add(q.Id);
		}
		return (localMap != null);
	}
	
  public string GetBundleNameForPrefab(string prefabName)
	{
		string assetName = null;
		// TryGetValue leaves assetName null for unknown prefabs; a null prefabName makes
		// Dictionary throw ArgumentNullException.
		_manifest.PrefabMap.TryGetValue(prefabName, out assetName);
		if(!String.IsNullOrEmpty(assetName) && !PlatformUtils.OnHiResDevice()) 
		{
			// Low-res devices use the low-res variant of the same asset; "X" becomes "X-LoRes".
			assetName = assetName + "-LoRes";
		}
		return assetName;
	}

  public AsyncRoutine<GameObject> GetMapPrefab(string prefabName)
	{
		return new AsyncRoutine<GameObject>(GetMapPrefabCo(prefabName));
	}

	IEnumerator GetMapPrefabCo(string prefabName)
	{
	  GameObject prefab = null;
		// For netbooks, the prefab is stored in the external asset bundle
    if(!String.IsNullOrEmpty(GetBundleNameForPrefab(prefabName)) ) 
    {
      string bundleName = GetBundleNameForPrefab(prefabName);
      if (!String.IsNullOrEmpty(bundleName) && !AssetBundles.Instance.IsCached(TEXTURE_RESOURCE_PATH + bundleName))
			{
				AsyncRoutine<Texture2D> gettingAsset = AssetBundles.Instance.GetMapPrefabTexture(prefabName);
				yield return StartCoroutine(gettingAsset);
			}
			prefab = (GameObject)Resources.Load(PREFAB_RESOURCE_PATH + prefabName, typeof(GameObject));
		}
		// For hi-res tablets, the prefab is bundled with the binary
    else
    {
      prefab = (GameObject)Resources.Load("Prefabs/Quests/Maps/" + prefabName, typeof(GameObject));
		}
		// The final yield carries the loaded prefab, or null if nothing exists at that resource
		// path.
		yield return prefab;
	}
	
	private void LoadManifest()
	{
		if (_manifest == null)
		{
			try
			{
  			TextAsset manifestAsset = (TextAsset)Resources.Load(MANIFEST_RESOURCE_PATH, typeof(TextAsset));
  			if (manifestAsset != null)
  			{
  				_manifest = JsonReader.Deserialize<ExternalMapManifest>(manifestAsset.text);
  			}
			}
			catch (Exception)
			{
			}
			// A missing or unreadable manifest falls back to an empty map, so every map is then
			// treated as bundled locally.
			if (_manifest == null)
			{
				_manifest = new ExternalMapManifest();
				_manifest.PrefabMap = new Dictionary<string,string>();
			}
		}
	}
}

public class ExternalMapManifest
{
	public Dictionary<string,string> PrefabMap;
}
