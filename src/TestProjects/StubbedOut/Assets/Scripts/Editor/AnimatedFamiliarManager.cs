using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

[RequireComponent(typeof(PrefabRegistry))]
public class AnimatedFamiliarManager : MonoBehaviour {

	public GameObject VirtualAnimatedFamiliarPrefab;

	[System.Serializable]
	public class FamiliarRegistryEntry {
		// The whole model, the sprite prefab, all that noize
		public GameObject Prefab;

		// if you want to scale it up or down
		public Vector3 GlobalScale = Vector3.one;
	};


	// this is a list of currently allocated familiars that are being used
	private List<InstanceRegistryEntry> _instanceRegistry;

	private PrefabRegistry _prefabRegistry;

	// whether this object is marked DontDestroyOnLoad
	public bool DontDestroy = false;

	private static AnimatedFamiliarManager _afm = null;
	public static AnimatedFamiliarManager Instance {
		get {
			if (_afm == null) {
				// The lookup result is cached. If no manager exists the result is null, and the
				// search repeats on the next access.
				_afm = GameObject.FindObjectOfType(typeof(AnimatedFamiliarManager)) as AnimatedFamiliarManager;
			}
			return _afm;
		}
	}

	/// <summary>
	/// Awake is called when the script instance is being loaded.
	/// </summary>
	public void Awake() {

		// create an intial array for the instance registry to track which familiars are currently spawned for use
		_instanceRegistry = new List<InstanceRegistryEntry>();

		// get the prefab registry for spawning the animated familars
		_prefabRegistry = GetComponent<PrefabRegistry>();

		// don't destroy this object if specified
		if (DontDestroy) {
			DontDestroyOnLoad( this.gameObject );
		}
	}

	/// <summary>
	/// Start is called on the frame when a script is enabled just before
	/// any of the Update methods is called the first time.
	/// </summary>
	public void Start() {
		StartCoroutine( CleanupReleased() );
	}

	/// <summary>
	/// Used by the Familiar to signal that it has been perma-deleted
	/// </summary>
	/// <param name='familiar'>
	/// Familiar.
	/// </param>
	public void Release( AnimatedFamiliar familiar ) {

		// Every release restarts the five-second grace period. The count is not floored, so extra
		// releases push it below zero.
		foreach (InstanceRegistryEntry entry in _instanceRegistry) {
			if (entry.Familiar==familiar) {
				entry.RefCount--;
				entry.ReleasedOn = Time.time;
			}
		}
	}

	/// <summary>
	/// Creates the familiar sprite from the prefab registry, or reuses one already spawned.
	/// </summary>
	/// <returns>
	/// The familiar. returns the newly created (or reused) familiar
	/// </returns>
	/// <param name='name'>
	/// Name. string of the type of creature that should be created
	/// </param>
	public AnimatedFamiliar Create(string name) {
		GameObject newFamiliarSpriteObj = null;
		AnimatedFamiliar newFamiliarSprite = null;

		// See if we can reuse an old one
		InstanceRegistryEntry entry = _instanceRegistry.FirstOrDefault(x => x.Name == name);
		if (entry != null) {
			entry.RefCount++;
			newFamiliarSprite = entry.Familiar;
		} else {
			// The new familiar is parented under the manager, and Reposition then gives it its own
			// z slot.
			newFamiliarSpriteObj = _prefabRegistry.CreateInstance(name, transform);
			newFamiliarSprite = newFamiliarSpriteObj.GetComponent<AnimatedFamiliar>();
			_instanceRegistry.Add(new InstanceRegistryEntry() { Name = name, Familiar = newFamiliarSprite, RefCount = 1 });
			Reposition();

		}

		return newFamiliarSprite;
	}

	/// <summary>
	/// Coroutine that wakes periodically to remove unused cached familiars
	/// </summary>
	/// <returns>
	/// Nothing - runs forever
	/// </returns>
	private IEnumerator CleanupReleased() {
		// One WaitForSeconds object is reused for every pass instead of allocating a new one each
		// second.
		WaitForSeconds wait = new WaitForSeconds(1f);

		while(true) {
			// Iterating backwards keeps RemoveAt from skipping the entry after a removed one.
			for ( int i = _instanceRegistry.Count - 1; i >= 0; --i ) {
				InstanceRegistryEntry entry = _instanceRegistry[i];
				// Cleanup runs once a second, so an unused familiar goes 5 to 6 seconds after its
				// last release.
				if (entry.RefCount <= 0 && Time.time - entry.ReleasedOn > 5f) {
					_instanceRegistry.RemoveAt(i);
					Destroy( entry.Familiar.gameObject );
					Reposition();
				}
			}
			yield return wait;
		}
	}

	/// <summary>
	/// creates an instance of a virtual anim familiar object, which is the object used to have 3d versions of the familiars in ugiu
	/// </summary>
	/// <returns>
	/// The virtual. returns the virtual anim familiar object that has been created
	/// </returns>
	/// <param name='name'>
	/// Name. the string name of the familiar
	/// </param>
	private VirtualAnimatedFamiliar CreateVirtual(string name)
	{
		GameObject virtualAnimatedFamiliarObj = (GameObject)Instantiate(VirtualAnimatedFamiliarPrefab);

		VirtualAnimatedFamiliar vaf = virtualAnimatedFamiliarObj.GetComponent<VirtualAnimatedFamiliar>();

		vaf.Create(name);

		return vaf;
	}

	/// <summary>
	/// Creates a familiar sprite and positions it at the specified parent. Will use a single render camera shared amongst
	/// all familiars, so be careful when multiple familiars coexist in the ugiu.
	/// </summary>
	/// <returns>
	/// The virtual. returns the newly created familiar sprite
	/// </returns>
	/// <param name='name'>
	/// Name. string name of the familiar
	/// </param>
	/// <param name='parent'>
	/// Parent. Unity transform where this object will be the child of. 
	/// </param>
	public VirtualAnimatedFamiliar CreateVirtual(string name, Transform parent, Vector3 scale) {
		VirtualAnimatedFamiliar newFamiliar = CreateVirtual( name );
		// Something didn't work. return early!
		if (newFamiliar==null) {
			return null;
		}

			// The new object has no parent yet, and assigning a parent keeps the world transform.
			// So scale becomes the world scale, not a scale relative to the parent.
			newFamiliar.transform.localScale = scale;
			newFamiliar.transform.parent = parent;


		newFamiliar.OffsetToGroundAnchor();

		return newFamiliar;
	}

	/// <summary>
	/// Sets the position of RenderCameras.  We need to space off the camera a bit
	/// so that if we are rendering several familiars to render textures that they don't
	/// conflict.
	/// </summary>
    void Reposition() {
        float dist = 0;
        foreach (AnimatedFamiliarManager.InstanceRegistryEntry familiar in _instanceRegistry) {
            // Offsets accumulate. With far clip planes of 100 and 50, the first familiar sits at z
            // 200 and the second at z 300.
            dist += familiar.Familiar.RenderCamera.farClipPlane * 2;
            familiar.Familiar.transform.localPosition = new Vector3(0,0, dist);
        }
    }



	public VirtualAnimatedFamiliar CreateVirtual(string name, Transform parent) {
		// Uses a unit scale.
		return CreateVirtual(name, parent, Vector3.one);
	}


	class InstanceRegistryEntry {
		public string Name;
		public AnimatedFamiliar Familiar;
		public float ReleasedOn;
		public int RefCount;
	};
}
