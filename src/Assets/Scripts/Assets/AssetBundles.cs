/*
 * Supplies assets either from built-in Resources or from asset bundles fetched from the configured
 * asset server, keeping a reference count per bundle so that concurrent requests share one load
 * and the last finisher unloads it. Awake sets the singleton and reads the JSON config; Start
 * waits for static data to choose the cache version. GetAssetCo tries Resources first, then either
 * waits for a bundle another coroutine is loading or downloads it, loads the named asset, and
 * releases its count. URLs whose bundles failed are kept in local storage and get a randomised
 * cache version on the next try. LoadAtlasBundleCo shares bundles the same way, but builds them
 * from text-asset bytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JsonFx.Json;
using ClientSDK.Utils;

public class AssetBundles : BaseScript
{
	public class AssetBundleConfig
	{
		/// <summary>
		/// The platform is fixed and becomes the first path segment after the server root in every
		/// bundle URL.
		/// </summary>
		public string Platform 
		{
			get
			{
				return "Android";
			}
		}
		public bool BundlesPresent;
		public bool ExternalAudio;
	}

	private static AssetBundles s_instance;
	private bool _assetsBundled;
	private AssetBundleConfig _config;
	/// <summary>
	/// Keyed by bundle-relative path; a null value marks a finished load that failed, so coroutines
	/// waiting on that key stop polling.
	/// </summary>
	private static Dictionary<string, AssetBundle> _bundleHash = new Dictionary<string, AssetBundle>();
	/// <summary>
	/// Number of live requests per bundle; a key being present means a load is running or the
	/// bundle is held.
	/// </summary>
	private static Dictionary<string, int> _bundleReferences = new Dictionary<string, int>();
	private List<string> _badUrls;
	private int cacheVersion = 1;
	
	public static AssetBundles Instance
	{
		get {
			return s_instance;
		}
	}

	public bool AssetsBundled
	{
		get {
			return _assetsBundled;
		}
	}
	
	public bool ExternalAudio
	{
		get {
			return _config.ExternalAudio;
		}
	}
	
	public new void Awake()
	{
		s_instance = this;

		TextAsset configOverride = (TextAsset)Resources.Load("Config/AssetBundles", typeof(TextAsset));
		_config = Json.GetObjectFromJson<AssetBundleConfig>(configOverride.text);

		_assetsBundled = _config.BundlesPresent;
	}

	public IEnumerator Start () 
	{
		yield return WaitUntil(() => StaticData.HasData);
		// Keeps the default of 1 when static data carries no game settings.
		cacheVersion = StaticData.GameSettings != null ? StaticData.GameSettings.AssetCacheVersion : cacheVersion;
		Debug.Log("AssetBundle cache version: " + cacheVersion);
	}

	/// <summary>
	/// Determines whether the asset bundle for the specified resource is cached (i.e. can be retrieved quickly)
	/// </summary>
	/// <returns><c>true</c> if the file is cached <c>false</c> otherwise.</returns>
	/// <param name="resourceFolderPathAndName">Resource folder path and name.</param>
	public bool IsCached (string resourceFolderPathAndName)
	{
		string prefix = BuildConfig.ActiveConfig.AssetServer;
		if(!prefix.EndsWith("/")) {
			prefix += "/";
		}
		// With server prefix P and resource "UI/Icon", this gives
		// P/Android/Resources/UI/Icon.unity3d.
		string url = prefix + _config.Platform + "/Resources/" + resourceFolderPathAndName + ".unity3d";
		// Only spaces are percent-encoded, the same way GetAssetCo encodes them, so the cache
		// lookup uses the same key as the download.
		string encodedUrl = url.Replace(" ", "%20");
		bool cached = Caching.IsVersionCached(encodedUrl, cacheVersion);
		if(!cached) {
			// A built-in resource counts as cached, and a "-LoRes" name also matches its
			// full-resolution resource.
			cached = Resources.Load(resourceFolderPathAndName) != null;

			if(!cached && resourceFolderPathAndName.Contains("-LoRes")) {
				cached = Resources.Load(resourceFolderPathAndName.Replace("-LoRes", string.Empty)) != null;
			}
		}

		return cached;
	}

	private void FlagBadDownload(string url) {
		LoadBadUrlList();
		if(!_badUrls.Contains(url)) {
			UnityEngine.Debug.Log("Flagging bad download: " + url);
			_badUrls.Add(url);
			
			// The whole list is rewritten on each change, so flags persist across sessions.
			LocalStorage.Instance.StoreObject("CorruptedAssetBundles", _badUrls.ToArray());
		}
	}

	private void ClearBadDownload(string url) {
		LoadBadUrlList();
		if(_badUrls.Contains(url)) {
			UnityEngine.Debug.Log("Clearing bad download: " + url);
			_badUrls.Remove(url);

			LocalStorage.Instance.StoreObject("CorruptedAssetBundles", _badUrls.ToArray());
		}
	}

	private bool IsCorruptedDownload(string url) {
		LoadBadUrlList();
		return _badUrls.Contains(url);
	}

	private void LoadBadUrlList() {
		if(_badUrls == null) {
			_badUrls = new List<string>();
			string[] stored = LocalStorage.Instance.LoadObject<string[]>("CorruptedAssetBundles");
			if(stored != null) {
				_badUrls = stored.ToList();
			}
			
		}
	}

	public void GetMapPrefabTexture(string prefabName, string materialName, Action<string, Texture2D> callback) {
		StartCoroutine(GetMapPrefabTextureCo(prefabName, materialName, callback));
	}
	private IEnumerator GetMapPrefabTextureCo(string prefabName, string materialName, Action<string, Texture2D> callback) {
		AsyncRoutine<Texture2D> texture = GetMapPrefabTexture(prefabName);
		yield return StartCoroutine(texture);
		callback(materialName, texture.Value);
	}
	public AsyncRoutine<Texture2D> GetMapPrefabTexture (string prefabName) {
		string assetName = ExternalMapUtils.Instance.GetBundleNameForPrefab (prefabName);
		string path = "Resources/External Resources/Maps/Textures/" + assetName;
		// The asset inside the bundle drops "-LoRes", so bundle "Map1-LoRes" is asked for asset
		// "Map1".
		return new AsyncRoutine<Texture2D> (GetAssetCo (path, assetName.Replace("-LoRes", string.Empty), true));
	}

	public AsyncRoutine<T> GetAsset<T> (string resourceFolderPathAndName, bool localIfAvailable = true) {
		// The asset name is the last path segment: "UI/Icons/Star" gives "Star"; with no slash
		// LastIndexOf is -1 and the whole string is used.
		string fileName = resourceFolderPathAndName.Substring(resourceFolderPathAndName.LastIndexOf('/') + 1);
		return new AsyncRoutine<T>(GetAssetCo("Resources/" + resourceFolderPathAndName, fileName, localIfAvailable));
	}

	public AsyncRoutine<T> GetAsset<T> (string resourceFolderPathAndName, string assetName, bool localIfAvailable = true) {
		return new AsyncRoutine<T>(GetAssetCo("Resources/" + resourceFolderPathAndName, assetName, localIfAvailable));
	}

	private IEnumerator GetAssetCo (string bundleRelativePathAndName, string assetName, bool localIfAvailable = true) {

		UnityEngine.Object asset = null;
		AssetBundle bundle = null;
		
		if(localIfAvailable) {
			string resourcePath = bundleRelativePathAndName;
			// Resources.Load paths are relative to the Resources folders, so the bundle prefix is
			// stripped first.
			if (resourcePath.StartsWith ("Resources/")) {
				resourcePath = resourcePath.Substring ("Resources/".Length);
			}
			
			asset = Resources.Load(resourcePath);
			if(asset == null && resourcePath.Contains("-LoRes")) {
				asset = Resources.Load(resourcePath.Replace("-LoRes", string.Empty));
			}
			
			if(asset != null) {
				// The result is handed back as the last object the coroutine yields.
				yield return asset;
				yield break;
			}
		}

		string url = null;
		
		// Another request already holds or is fetching this bundle, so this one counts itself and
		// polls each frame until an entry, possibly null, appears.
		if(_bundleReferences.ContainsKey(bundleRelativePathAndName))
		{
			IncrementReferenceCount(bundleRelativePathAndName);
			
			while(!_bundleHash.ContainsKey(bundleRelativePathAndName))
			{
				yield return null;
			}
			
			bundle = _bundleHash[bundleRelativePathAndName];
		}
		else
		{
			// The first requester counts itself before yielding, so requests arriving during the
			// download take the waiting branch.
			IncrementReferenceCount(bundleRelativePathAndName);

			string root = BuildConfig.ActiveConfig.AssetServer;
			if(!root.EndsWith("/")) {
				root = root + "/";
			}
			url = root + _config.Platform + "/" + bundleRelativePathAndName + ".unity3d";
			string encodedUrl = url.Replace(" ", "%20");
			// A flagged URL asks for a random version from cacheVersion to cacheVersion+499, so
			// the bad cached copy is unlikely to be reused; with cacheVersion 1 and Next returning
			// 42, version 43 is requested.
			int version = IsCorruptedDownload(url) ? new System.Random().Next(500) + cacheVersion : cacheVersion;
			using (WWW www = WWW.LoadFromCacheOrDownload(encodedUrl, version))
			{
				yield return www;
				if(www.error != null)
				{
					// The null entry is stored before the count is released, so waiting coroutines
					// leave their loop with no bundle.
					_bundleHash[bundleRelativePathAndName] = null;
					DecrementReferenceCount(bundleRelativePathAndName);
					FlagBadDownload(url);
					yield break;
				}
				bundle = www.assetBundle;
			}
			
			// Stored once the WWW is disposed; waiters see it on their next poll.
			_bundleHash[bundleRelativePathAndName] = bundle;
		}
		
		if(bundle != null)
		{
			// A bundle that loads but lacks the asset flags its URL; a successful load clears the
			// flag.
			asset = bundle.Load(assetName);
			
			// This is for flagging corrupted assets...
			if(asset == null)
				FlagBadDownload(url);
			else
				ClearBadDownload(url);
			
		}
		// Each request releases its count once; the last release unloads the bundle.
		DecrementReferenceCount(bundleRelativePathAndName);
		
		yield return asset;
	}
	

	private void IncrementReferenceCount(string key)
	{
		if(_bundleReferences.ContainsKey(key))
		{
			_bundleReferences[key] = _bundleReferences[key] + 1;
		}
		else
		{
			_bundleReferences[key] = 1;
		}
	}

	/// <summary>
	/// Two requests raise the count to 2; the first to finish drops it to 1 and the second to 0,
	/// which removes both map entries and unloads the bundle, so the next request loads it again.
	/// </summary>
	private void DecrementReferenceCount(string key)
	{
		if(_bundleReferences.ContainsKey(key))
		{
			_bundleReferences[key] = _bundleReferences[key] - 1;
			if(_bundleReferences[key] <= 0)
			{
				_bundleReferences.Remove(key);
				AssetBundle bundle = null;
				_bundleHash.TryGetValue(key, out bundle);
				if(bundle != null)
				{
					// False doesn't destroy assets, which we don't want to do.
					// This may require you to explicitly destroy textures, et al.
					bundle.Unload(false);
				}
				_bundleHash.Remove(key);
			}
		}
	}

	public void LoadAtlasBundle(string filename, DeviceTextureRegistry.RegistryEntry entry, Action<Texture2D, DeviceTextureRegistry.RegistryEntry> callback) {
		StartCoroutine(LoadAtlasBundleCo(filename, entry, callback));
	}

	/// <summary>
	/// Keyed by file name and built from the bytes of text asset Atlases/Textures/&lt;filename&gt;;
	/// the callback runs only when the texture is found, and other failures are only logged.
	/// </summary>
	private IEnumerator LoadAtlasBundleCo(string filename, DeviceTextureRegistry.RegistryEntry entry, Action<Texture2D, DeviceTextureRegistry.RegistryEntry> callback) {
		AssetBundle bundle = null;

		if(_bundleReferences.ContainsKey(filename))
		{
			IncrementReferenceCount(filename);
			
			while(!_bundleHash.ContainsKey(filename))
			{
				yield return null;
			}
			
			bundle = _bundleHash[filename];
			// It joined a failed load, so it releases its own count here, because the release
			// after loading the texture will not run.
			if(bundle == null)
				DecrementReferenceCount(filename);
		}
		else
		{
			IncrementReferenceCount(filename);

			TextAsset txt = (TextAsset) Resources.Load("Atlases/Textures/" + filename, typeof(TextAsset));
			if(txt != null) {
				AssetBundleCreateRequest request = AssetBundle.CreateFromMemory(txt.bytes);
				yield return request;
				
				if(request.assetBundle != null) {
					bundle = request.assetBundle;
					_bundleHash[filename] = bundle;
				} else {
					_bundleHash[filename] = null;
					DecrementReferenceCount(filename);
					Debug.LogWarning("Asset bundle could not be retrieved from text asset " + filename);
				}
			} else {
				_bundleHash[filename] = null;
				DecrementReferenceCount(filename);
				Debug.LogWarning("Failed to load bundle " + filename);
			}
		}
		
		if(bundle != null)
		{
			Texture2D texture = (Texture2D) bundle.Load(entry.TextureName, typeof(Texture2D));
			if(texture != null) {
				callback(texture, entry);
			} else {
				Debug.LogWarning("Failed to load texture from bundle for " + filename);
			}
			
			// Releases this request's count after the texture is taken from the bundle.
			DecrementReferenceCount(filename);
		}
	}
}
