using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TextureLoadManager : MonoBehaviour
{
    //This stores which textures are loaded and how many objects are referencing them
    private static Dictionary<String, int> _refCounter;

    //The path should be set from the map when it is intantiated
    public String BackgroundTexturePath;

    static TextureLoadManager()
    {
        _refCounter = new Dictionary<string, int>();
    }

    private static int IncrementRef(String path)
    {
        int value = 0;

        if (_refCounter.ContainsKey(path))
        {
            value = _refCounter[path];
        }
        // A path not yet seen starts at 0, so the first call stores 1.
        _refCounter[path] = ++value;
        return value;
    }

    private static int DecrementRef(String path)
    {
        int value = 0;

        // Unknown paths are left out of the dictionary and report 0.
        if (_refCounter.ContainsKey(path))
        {
            value = _refCounter[path];
            _refCounter[path] = --value;
        }
        return value;
    }

    //Whenever an object becomes visible, load the appropriate texture if its not already loaded
    public void OnEnable()
    {
        Debug.Log("Enabling " + this.name);
        // The texture goes on the shared material, so every renderer using that material sees it.
        if (renderer.sharedMaterial.mainTexture == null)
        {
            Texture2D bgTexture = (Texture2D)Resources.Load(BackgroundTexturePath, typeof(Texture2D));
            renderer.sharedMaterial.mainTexture = bgTexture;
        }

        //Increment the reference counter
        int count = IncrementRef(BackgroundTexturePath);
    }

    //When an object is made invisible, decrement the reference counter and free up the texture
    public void OnDisable()
    {
        Debug.Log("Disabling " + this.name);
        int count = DecrementRef(BackgroundTexturePath);
        // Only the last disabled user unloads. Example: two maps on one path count 2; disabling
        // one leaves 1 and keeps the texture; disabling the second reaches 0 and unloads it.
        if (count == 0)
        {
            Resources.UnloadAsset(renderer.sharedMaterial.mainTexture);
            renderer.sharedMaterial.mainTexture = null;
        }
    }
}
