using UnityEngine;

using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Familiar model that plays random idle flairs, tints its sprites and can render itself through
/// its own camera into a square temporary render texture.
/// </summary>
public class AnimatedFamiliar : MonoBehaviour {

	// list of animations that can be played at random during idle pauses, like blinking, ears twitching, etc
	public AnimationClip[] IdleFlairClips;

	// reference to the render texture and camera used to capture an image of the model...used for the UI familiar display
	public RenderTexture RenderTexture;
	// this is the size of the temporary render texture created by this instance. A smaller texture will save video memory and animate faster
	public int RenderCameraSize = 512;

	public Camera RenderCamera;

	public Transform GroundAnchor;

	// Which way should this bad boy face?
	public FacingDirection Facing;

	[System.Serializable]
	public class SpriteOutlineSettings {
		// change this to edit the color of the sprite outline when the familiar is rendered to a texture
		public Color Color = Color.black;
		// change this to edit the thickness of the outline
		[Range(0, 0.02f)] public float Weight = 0.007f;
		// change this to edit the smoothness of the outline. Higher values are smoother, but take more damn time
		[Range(0, 16f)] public float Softness = 0;
	};
	// Top level group of sprite outline values.
	public SpriteOutlineSettings OutlineSettings;

	// sprites that get tinted with TintColor
	public SpriteBase[] TintableSprites;
	public Color TintColor;

	public float MinIdleFlairWait = 5f;
	public float MaxIdleFlairWait = 12f;

	public enum FacingDirection {
		None, Left, Right
	}

	// Use this for initialization
	public void Awake() {
		// check if we have a render camera, and if so we create the render texture and hook it up to the camera
		if ( RenderCamera != null ) {
			int cameraSize = RenderCameraSize;
			// The texture is square with RenderCameraSize on each side, so 512 gives 512x512.
			// OnDestroy hands it back through ReleaseTemporary.
			RenderTexture = RenderTexture.GetTemporary( cameraSize, cameraSize );
			RenderCamera.targetTexture = RenderTexture;
			// An aspect of 1 matches the square target, so the capture is not stretched.
			RenderCamera.aspect = 1;
		}
		// A weight of 0 is treated as unset and replaced by an opaque black outline with weight
		// 0.003 and softness 5. Setting the weight to 0 therefore never removes the outline.
		if (OutlineSettings.Weight == 0) {
			OutlineSettings.Color = new Color(0f, 0f, 0f, 1f);
			OutlineSettings.Weight = 0.003f;
			OutlineSettings.Softness = 5f;
		}
	}

	/// <summary>
	/// Start is called on the frame when a script is enabled just before
	/// any of the Update methods is called the first time.
	/// </summary>
	public void Start() {
		// if we have idle flair clips available, start the flair idle sequence
		if (IdleFlairClips.Length>0) {
			// This is started by name because StopAnimating stops it with
			// StopCoroutine("RandomizeIdle"), which only affects coroutines started by name.
			StartCoroutine( "RandomizeIdle" );
		}

		// if we have at least 1 tintable sprite, apply the tint color
		if (TintableSprites.Length>0) {
			this.SetTintColor(TintColor);
		}
	}

	public void OnDestroy() {
		// when being destroyed, release the render texture
		if ( this.RenderTexture != null ) {
			RenderTexture.ReleaseTemporary( this.RenderTexture );
		}
		// Lets the manager lower this familiar's reference count. The manager destroys pooled
		// familiars once the count is at or below zero and five seconds have passed.
		AnimatedFamiliarManager afm = GameObject.FindObjectOfType(typeof(AnimatedFamiliarManager)) as AnimatedFamiliarManager;
		if (afm != null) {
			afm.Release(this);
		}
	}

	/// <summary>
	/// Disables the mesh renderer.
	/// </summary>
	/// <param name='evt'>
	/// Expects the following values:
	/// evt.stringParameter: this is the child gameobject name to set disabled
	/// evt.animationState.name: this is the name of the animation that should have the highest weight for the change to take place
	/// </param>
	public void DisableMeshRenderer(AnimationEvent evt) {
		string goName = evt.stringParameter;

		Transform goTrans = transform.FindChild(goName);
		if (goTrans != null) {
			MeshRenderer mr = goTrans.GetComponentInChildren<MeshRenderer>();
			// The weight check keeps events from a clip that is blending out from toggling
			// renderers while another clip dominates.
			if (mr!=null && mr.enabled && IsAnimationHighestWeight(evt.animationState.name)) {
				mr.enabled = false;
			}
		}

	}

	/// <summary>
	/// Enables the mesh renderer.
	/// </summary>
	/// <param name='evt'>
	/// Expects the following values:
	/// evt.stringParameter: this is the child gameobject name to set enabled
	/// evt.animationState.name: this is the name of the animation that should have the highest weight for the change to take place
	/// </param>
	public void EnableMeshRenderer(AnimationEvent evt) {
		string goName = evt.stringParameter;

		Transform goTrans = transform.FindChild(goName);
		if (goTrans != null) {
			MeshRenderer mr = goTrans.GetComponentInChildren<MeshRenderer>();
			// Same rule as DisableMeshRenderer: the change only applies when the event's clip has
			// the highest weight.
			if (mr!=null && !mr.enabled && IsAnimationHighestWeight(evt.animationState.name)) {
				mr.enabled = true;
			}
		}
	}

	/// <summary>
	/// Returns true when no other state weighs more than the named one, so ties count as highest.
	/// The name must be a state in this animation.
	/// </summary>
	private bool IsAnimationHighestWeight( string name ) {

		float wgt = this.animation[name].weight;

		foreach (AnimationState state in this.animation) {
			if (state.name!=name && state.weight>wgt) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// stop animating and cancel any idle flairs
	/// </summary>
	public void StopAnimating() {
		// i think this hard stops any animation in progress
		this.animation.Stop();

		// kill the idle RNG
		this.StopCoroutine("RandomizeIdle");
	}

	/// <summary>
	/// Play animation without specifying an idle animation to go to afterwards. assumes we go to "idle."
	/// </summary>
	/// <param name='name'>
	/// Name.
	/// </param>
	public void PlayAnimation(string name) {
		StartCoroutine(PlayAnimationCo(name, "idle"));
	}

	/// <summary>
	/// Plays the animation.
	/// </summary>
	/// <param name='name'>
	/// Name. - the name of the animaion to initially play
	/// </param>
	/// <param name='postLoopAnimation'>
	/// Post loop animation. - the name of the animation to return to after initial animation is finished
	/// </param>
	public void PlayAnimation(string name, string postLoopAnimation) {
		StartCoroutine(PlayAnimationCo(name, postLoopAnimation));
	}

	/// <summary>
	/// The coroutine function that actually plays the animations.
	/// </summary>
	/// <param name='name'>
	/// Name. - the name of the animaion to initially play
	/// </param>
	/// <param name='postLoopAnimation'>
	/// Post loop animation. - the name of the animation to return to after initial animation is finished
	/// </param>
	IEnumerator PlayAnimationCo(string name, string postLoopAnimation) {
		this.animation.CrossFade(name);

		// queue up postLoopAnim to play after requested ainm
		this.animation.PlayQueued(postLoopAnimation);

		// The coroutine ends in the same frame, so a caller yielding on it resumes at once rather
		// than after the clip.
		yield break;
	}

	/// <summary>
	/// Gets the playing animation.
	/// </summary>
	/// <returns>
	/// The playing animation. - animation clip of currently running animation
	/// </returns>
	AnimationClip GetPlayingAnimation() {
		// initialize ptr as null in case we're not currently playing anything
		AnimationClip anim = null;

		// iterate through each animation in the animation object and see if it's playing
		foreach (AnimationState state in this.animation) {
			// When several states are playing, the last one enumerated is returned. Null is
			// returned when none are playing.
			if ( this.animation.IsPlaying( state.name ) ) {
				anim = state.clip;
			}
		}

		return anim;
	}

	/// <summary>
	/// this coroutine runs forever and waits for random amounts of time to play an idle flair animation
	/// </summary>
	/// <returns>
	/// Nothing. loops forever.
	/// </returns>
	IEnumerator RandomizeIdle() {
		while(true) {
			// wait a random amount of time
			float wait = Random.Range(MinIdleFlairWait, MaxIdleFlairWait);
			yield return new WaitForSeconds(wait);

			// if we're only idling, do it
			if (this.animation.IsPlaying("idle")) {
				// The int overload of Random.Range excludes the upper bound, so the index stays
				// within 0..Length-1.
				AnimationClip clip = IdleFlairClips[Random.Range(0, IdleFlairClips.Length)];
				// do it! and wait for it to complete
				yield return StartCoroutine(PlayAnimationCo(clip.name, "idle"));
			}
		}
	}

	// cycles the tint through random colors
	IEnumerator RandomizeTint() {
		while(true) {
			// Each channel is in 0..1 and alpha defaults to 1, so every tint is opaque.
			Color c = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			SetTintColor(c);
			yield return new WaitForSeconds(0.1f);
		}
	}

	// tints all tintable sprites
	private void SetTintColor(Color c) {
		foreach (SpriteBase sprite in this.TintableSprites) {
			sprite.SetColor(c);
		}
	}


}
