/*
 * Holds the material-to-texture entries read from a JSON config in Resources, loaded on Awake and
 * kept across scene loads. The texture pickers look entries up by material name.
 */
using JsonFx.Json;
using System.Collections.Generic;
using UnityEngine;

public class DeviceTextureRegistry : MonoBehaviour
{
	public class RegistryEntry
	{
		public string MaterialName;
		public string MaterialPath;
		public string TextureName;
		public string HiResTexturePath;
		public string LoResTexturePath;
	}

	public class Registry
	{
		public List<RegistryEntry> Entries;
	}

	/// <summary>
	/// Materials listed here are loaded straight from Resources by RuntimeTexturePicker instead of
	/// through an atlas bundle.
	/// </summary>
	public static List<string> ATLAS_WHITELIST;
	
	public static List<RegistryEntry> Entries;
	
	static DeviceTextureRegistry() {
		List<string> list = new List<string>();
		list.Add("Atlas-Menu");
		ATLAS_WHITELIST = list;
	}
	
	public void Awake() {
		DontDestroyOnLoad(gameObject);
		Load();
	}
		
	public static void Load()
	{
		TextAsset textAsset = (TextAsset) Resources.Load("Config/DeviceTextures.json", typeof(TextAsset));
		// If the config is missing or empty, Load still leaves Entries as an empty list.
		if(textAsset != null && textAsset.text.Length > 0) {
			Registry registry = JsonReader.Deserialize<Registry>(textAsset.text);
			Entries = registry.Entries;
			if(Entries.Count > 0) {
				ClientSDK.Utils.Logger.Log(Entries[0].MaterialName);
			}
		} else {
			Entries = new List<RegistryEntry>();
		}
	}
	
	public static RegistryEntry EntryForMaterial(Material m) {
		if(m == null) {
			ClientSDK.Utils.Logger.LogError("Material is null");
			return null;
		}
		
		if(Entries == null)
		{
			return null;
		}
		
		foreach(RegistryEntry entry in Entries)
		{
			// The match is on exact name and the first one is returned, so with duplicate names
			// the earliest entry wins.
			if(entry.MaterialName == m.name)
			{
				return entry;
			}
		}
		return null;
	}

	public void OnEnable()
	{

	}
}
