/*
 * On Awake, finds every mesh renderer under the object and supplies a main texture for each
 * registered material that lacks one: whitelisted atlases come straight from Resources, and others
 * come through AssetBundles.LoadAtlasBundle in full or "-LoRes" form depending on the device.
 * Static state groups the waiting renderers per registry entry and allows one load per material
 * name. OnAtlasLoaded assigns the arrived texture, and ProcessAtlas rescales the SimpleSprite
 * coordinates to match it.
 */
using UnityEngine;
using System.Collections.Generic;

public class RuntimeTexturePicker : MonoBehaviour
{
	private static List<string> _alreadyLoading = new List<string>();
	private static Dictionary<DeviceTextureRegistry.RegistryEntry, List<MeshRenderer>> _pending = new Dictionary<DeviceTextureRegistry.RegistryEntry, List<MeshRenderer>>();
	private static Dictionary<string, UnityEngine.AssetBundle> _bundleHash = new Dictionary<string, UnityEngine.AssetBundle>();
	private static Dictionary<string, int> _bundleReferences = new Dictionary<string, int>();
	
	public static void ForgetLoadedTextures() {
		_alreadyLoading = new List<string>();
		_pending = new Dictionary<DeviceTextureRegistry.RegistryEntry, List<MeshRenderer>>();
		_bundleHash = new Dictionary<string, UnityEngine.AssetBundle>();
		_bundleReferences = new Dictionary<string, int>();
	}
	
	
	public void Awake()
	{
		// Passing true also collects renderers on inactive children.
		MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>(true);
		foreach(MeshRenderer mr in renderers) {
			if(mr.sharedMaterial == null) {
				ClientSDK.Utils.Logger.LogError("GameObject has MeshRenderer with no material assigned [" + mr.name + "]");
				continue;
			}

			ProcessRenderer(mr);
		}
	}

	protected virtual void ProcessRenderer(MeshRenderer mr) {
		DeviceTextureRegistry.RegistryEntry entry = DeviceTextureRegistry.EntryForMaterial(mr.sharedMaterial);
		if(entry == null) {
			return;
		}
		
		// If the main texture of this material already exists, we don't 
		// have anything to do... it's loaded
		if(mr.sharedMaterial.mainTexture == null) {

			List<MeshRenderer> renderers = new List<MeshRenderer>();
			// _pending is keyed by the entry object; entries come from the shared static registry
			// list, so the same material maps to the same key.
			if(_pending.ContainsKey(entry))
			{
				renderers = _pending[entry];
			}
			
			if(renderers.Contains(mr))
				return;
					
			renderers.Add(mr);
			_pending[entry] = renderers;
			
			// We'll turn it on when the load bundle comes back
			mr.enabled = false;

			Texture2D loadedTexture = null;
			if(DeviceTextureRegistry.ATLAS_WHITELIST.Contains(entry.MaterialName)) {
				loadedTexture = Resources.Load(entry.HiResTexturePath, typeof(Texture2D)) as Texture2D;
			}
			
			// A whitelisted texture is assigned at once, and the renderer is taken back out of the
			// pending list so the bundle callback never touches it.
			if(loadedTexture != null) {
				mr.enabled = true;
				mr.sharedMaterial.mainTexture = loadedTexture;
				ProcessAtlas(mr, entry);
				
				renderers.Remove(mr);
				_pending[entry] = renderers;
				
				return;
			}
			
			if(!_alreadyLoading.Contains(entry.MaterialName))
			{
				_alreadyLoading.Add(entry.MaterialName);

				// A low-res device asks for the "-LoRes" bundle, so material "Atlas-Shop" becomes
				// "Atlas-Shop-LoRes".
				string assetPath = PlatformUtils.OnHiResDevice() ? entry.MaterialName : entry.MaterialName + "-LoRes";
				
				// State image exceptions (UI looks for non-LoRes), also arena is relying on the resources named w/o LoRes
				bool stateImageException = false; 
				
				// Story1 and Story2 always use the full-resolution name.
				if(stateImageException || entry.MaterialName == "Story1" || entry.MaterialName == "Story2") {
					assetPath = entry.MaterialName;
				}
				
				LoadBundle(assetPath, entry);
			}
		} else {
			ProcessAtlas(mr, entry); // Force it through normal processing for scaling
		}
	}
	
	private void LoadBundle(string filename, DeviceTextureRegistry.RegistryEntry entry)
	{
		AssetBundles.Instance.LoadAtlasBundle(filename, entry, OnAtlasLoaded);
	}
	
	private void OnAtlasLoaded(Texture2D atlas, DeviceTextureRegistry.RegistryEntry entry) {
		if(entry == null) {
			return;
		}

		if(atlas != null && _pending != null && _pending.ContainsKey(entry))
		{
			List<MeshRenderer> renderers = _pending[entry];
			if(renderers == null) {
				return;
			}
			
			foreach(MeshRenderer mr in renderers)
			{
				if(mr == null)
				{
					continue;
				}
				
				mr.enabled = true;
				if(mr.sharedMaterial.mainTexture != atlas) {
					mr.sharedMaterial.mainTexture = atlas;
				}
				
				ProcessAtlas(mr, entry);
			}
			
			_pending.Remove(entry);
		}
		
		// The material name is freed on every call with a non-null entry, so a later renderer can
		// start a new load.
		_alreadyLoading.Remove(entry.MaterialName);
	}

	protected void ProcessAtlas(MeshRenderer mr, DeviceTextureRegistry.RegistryEntry entry) {
		if(mr == null) {
			ClientSDK.Utils.Logger.Log("Renderer in processing is null");
			return;
		}
		
		mr.enabled = true;
		
		SimpleSprite s = mr.gameObject.GetComponent<SimpleSprite>();
		if(mr.sharedMaterial.mainTexture != null && s != null) {
			// Coordinates are halved only when bundles are in use and the device is not hi-res; a
			// lower-left pixel of (0,1023) becomes (0,511.5).
			float scaleMod = AssetBundles.Instance.AssetsBundled && !PlatformUtils.OnHiResDevice() ? 0.5f : 1f;
			
			// This seems weird, but it's in line with the state image management
			bool stateImageException = false; 
			
			if(stateImageException || entry.MaterialName == "Story1" || entry.MaterialName == "Story2") {
				scaleMod = 1f;
			}
			
			Vector2 pixelDims = s.pixelDimensions * scaleMod;
			Vector2 ll = s.lowerLeftPixel * scaleMod;
			
			Texture currentTexture = mr.sharedMaterial.mainTexture;
			// Only a Texture2D is applied to the sprite; other texture types leave it unchanged.
			if(currentTexture is Texture2D) {
				s.SetTexture(currentTexture as Texture2D);
				s.SetPixelDimensions(pixelDims);
				s.SetLowerLeftPixel(ll);
			}
		}
	}

	public void OnEnable () 
	{
	
	}
}
