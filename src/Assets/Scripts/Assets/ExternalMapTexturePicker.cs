/*
 * Gives a quest scroll item's background its map texture, loading it through AssetBundles when the
 * shared material has none yet. Renderers waiting on the same material are grouped in the static
 * _pending map and hidden in the meantime. _alreadyLoading keeps it to one request per material.
 * ProcessPending applies the texture and shows the renderers when the callback arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using JsonFx.Json;

/// <summary>
/// Loads the map texture for a quest scroll item's background.
/// </summary>
public class ExternalMapTexturePicker : MonoBehaviour {
	private static Dictionary<string, List<MeshRenderer>> _pending = new Dictionary<string, List<MeshRenderer>>();
	private static List<string> _alreadyLoading = new List<string>();
	
	/// <summary>
	/// Clears pending and in-progress map texture requests.
	/// </summary>
	public static void ForgetLoadedMaps() {
		// The collections are replaced, so a callback still in flight finds no pending entry for
		// its material.
		_pending = new Dictionary<string, List<MeshRenderer>>();
		_alreadyLoading = new List<string>();
	}

	public void Awake()
	{
		QuestScrollItem qsi = gameObject.GetComponent<QuestScrollItem>();
		if(qsi != null)
			ProcessRenderer(qsi, qsi.Background.gameObject.renderer as MeshRenderer);
	}
	
	protected virtual void ProcessRenderer(QuestScrollItem qsi, MeshRenderer mr) {
	
		// If the main texture of this material already exists, it's loaded
		if(mr.sharedMaterial.mainTexture == null) {
			// The key is the object name with "(Clone)" removed and trimmed, so "Map3(Clone) "
			// becomes "Map3"; it selects the bundle.
			string key = qsi.gameObject.name;
			if(key.Contains("(Clone)"))
				key = key.Replace("(Clone)", string.Empty);
			key = key.Trim();
			
			string materialName = mr.sharedMaterial.name;
			
			List<MeshRenderer> renderers = new List<MeshRenderer>();
			if(_pending.ContainsKey(materialName))
			{
				renderers = _pending[materialName];
			}
			
			// A renderer already waiting is not added twice.
			if(renderers.Contains(mr))
				return;
					
			renderers.Add(mr);
			_pending[materialName] = renderers;
			
			// We'll turn it on in ProcessPending
			mr.enabled = false;
			
			if(!_alreadyLoading.Contains(materialName))
			{
				_alreadyLoading.Add(materialName);

				AssetBundles.Instance.GetMapPrefabTexture(key, materialName, ProcessPending);
			}
		} else {
			AssignMap(mr, mr.sharedMaterial.mainTexture as Texture2D);
		}
	}
	
	protected void ProcessPending(string entry, Texture2D texture)
	{
		// With a null texture the renderers stay hidden and pending, but the material is still
		// freed from _alreadyLoading so a later Awake can request it again.
		if(texture != null && _pending != null && _pending.ContainsKey(entry))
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
				if(mr.sharedMaterial.mainTexture != texture) {
					mr.sharedMaterial.mainTexture = texture;
				}
				
				AssignMap(mr, texture);
			}
			
			_pending.Remove(entry);
		}
		
		_alreadyLoading.Remove(entry);
	}

	protected void AssignMap(MeshRenderer mr, Texture2D texture) {
		// Sprite coordinates are halved off hi-res devices: 512x256 pixel dimensions become
		// 256x128, matching a half-size texture.
		float scaleMod = PlatformUtils.OnHiResDevice() ? 1f : 0.5f;

		mr.enabled = true;
		mr.sharedMaterial.mainTexture = texture;
		
		SimpleSprite s = mr.gameObject.GetComponent<SimpleSprite>();
		if(s != null) {
			Vector2 pixelDims = s.pixelDimensions * scaleMod;
			Vector2 ll = s.lowerLeftPixel * scaleMod;
			s.SetTexture(texture);
			s.SetPixelDimensions(pixelDims);
			s.SetLowerLeftPixel(ll);
		}
	}
}
