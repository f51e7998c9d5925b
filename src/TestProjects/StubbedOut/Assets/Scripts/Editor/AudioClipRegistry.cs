/*
 * Maps group names to lists of clip names and picks one clip name per request, preferring clips
 * that are already available when audio comes from external bundles; GetClip then loads a clip by
 * path through AssetBundles. Awake must run before SelectClipFromGroup, since it builds the name
 * lookup and the set of first clip names.
 */
using UnityEngine;

using System.Collections.Generic;

public class AudioClipRegistry : MonoBehaviour {

	public bool saveRegistry;


	[System.Serializable]
	public class AudioClipRegistryEntry {
		public string Name;
		public AudioClip[] Clips;
	}

	[System.Serializable]
	public class AudioEntry {
		public string Name;
		public string[] ClipNames;
	}
	
	public List<AudioClipRegistryEntry> Entries;
	public List<AudioEntry> DynamicEntries;

	Dictionary<string, AudioEntry> _lookup;
	List<string> _firsts;

    public void Awake()
    {        
        _lookup = new Dictionary<string, AudioEntry>();
        foreach (AudioEntry entry in DynamicEntries)
        {
            // Dictionary.Add throws if two dynamic entries share a name.
            _lookup.Add(entry.Name, entry);
        }

        _firsts = new List<string>();
        foreach (AudioEntry entry in DynamicEntries)
        {
            // Collects each group's first clip name once; SelectClipFromGroup treats these names
            // as ready to play.
            if (entry.ClipNames != null && entry.ClipNames.Length > 0 && !_firsts.Contains(entry.ClipNames[0])) {
                _firsts.Add(entry.ClipNames[0]);
            }
        }
    }

    public string SelectClipFromGroup(string name)
    {
        string output = null;
        if (_lookup.ContainsKey(name)) {
            AudioEntry entry = _lookup[name];
            if (entry != null && entry.ClipNames.Length > 0) {                                
                if (entry.ClipNames.Length == 1) {
                    output = entry.ClipNames[0];
                } else {
                    // Integer Random.Range excludes the max, so with three names idx is 1 or 2,
                    // and index 0 is used only as the fallback below.
                    int idx = UnityEngine.Random.Range(1, entry.ClipNames.Length);
                    if (AssetBundles.Instance.ExternalAudio)
                    {
                        if (_firsts.Contains(entry.ClipNames[idx]) || AssetBundles.Instance.IsCached(entry.ClipNames[idx])) {
                            output = entry.ClipNames[idx];
                        }
                        else {
                            // Just output the first one but cache the others.
                            output = entry.ClipNames[0];
                            // Starts loading the picked clip in the background so a later call can
                            // find it cached and return it.
                            StartCoroutine(AssetBundles.Instance.GetAsset<AudioClip>(entry.ClipNames[idx], true));
                        }
                    } else
                    {
                        output = entry.ClipNames[idx];
                    }
                }
            }
        } else
        {
            Debug.LogWarning("Audio Group with name [" + name + "] not found");
        }

        return output;
    }
	
	public AsyncRoutine<AudioClip> GetClip(string clipName)
	{
        // Keeps the text after the last slash, so a path ending in "/hit" gives "hit"; with no
        // slash the whole name is kept.
        string assetName = clipName.Substring(clipName.LastIndexOf('/') + 1);

		string bundleName = clipName;
		string objName = clipName;
		
		if (objName.StartsWith("Resources/"))
		{
			objName = objName.Substring("Resources/".Length);
		}
		
		Object existing = Resources.Load(objName);
		if (existing == null)
		{
			bundleName = clipName + "_v3";
		}

		return AssetBundles.Instance.GetAsset<AudioClip>(bundleName, assetName, true);
	}
}
