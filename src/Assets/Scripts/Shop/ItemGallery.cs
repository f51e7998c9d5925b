/*
 * Base for a horizontal gallery whose camera slides between items that subclasses load on demand.
 * Subclasses supply item sizes, availability checks and async load routines, and lay loaded items
 * out edge to edge through AppendItem and PrependItem. A swipe, or a call to MoveNext,
 * MovePrevious or MoveToIndex, runs the matching load routine, makes its result the current item
 * and tweens the camera onto it. Swipes are ignored until that move ends. After each move, items
 * with no renderer inside the main camera's view are destroyed and dropped from the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class ItemGallery<T> : MonoBehaviour where T : MonoBehaviour {
   public Camera CameraToMove;
    public GameObject Container;
    protected List<T> _loadedItems;
    protected T _currentItem;
    /// <summary>
    /// Set while MoveCamera runs; only OnSwipe checks it, so direct Move calls are not blocked.
    /// </summary>
    private bool _blockInput;

    protected abstract Vector2 GetItemDimensions(T item);
    protected abstract bool HasNext();
    protected abstract bool HasPrevious();
    protected abstract bool HasIndex(int index);
    protected abstract AsyncRoutine<T> LoadInitial();
    protected abstract AsyncRoutine<T> LoadNext();
    protected abstract AsyncRoutine<T> LoadPrevious();
    protected abstract AsyncRoutine<T> LoadIndex(int index);

    public virtual void Start() {
        _loadedItems = new List<T>();

        SwipeDetector detector = CameraToMove.GetComponentInChildren<SwipeDetector>();
        if(detector != null) {
            detector.blockKey = SwipeDetector.SwipeBlockKey.MAPS;
        }

        StartCoroutine(StartCo());
    }

    private IEnumerator StartCo() {
        var routine = LoadInitial();
        yield return StartCoroutine(routine);
        // A null result leaves the focus and camera unchanged; the first item is shown with a
        // zero-time move.
        if(routine.Value != null) {
            _currentItem = routine.Value;
            StartCoroutine(MoveCamera(0.0f));
        }
    }

    public virtual void OnEnable() {
        CameraToMove.GetComponentInChildren<SwipeDetector>().Swipe += OnSwipe;
    }

    public virtual void OnDisable() {
        if(CameraToMove != null) {
            SwipeDetector detector = CameraToMove.GetComponentInChildren<SwipeDetector>();
            if(detector != null) {
                detector.Swipe -= OnSwipe;
            }
        }
    }

    public T GetItemBefore(T item) {
        int index = _loadedItems.IndexOf(item);
        // IndexOf gives -1 for an unknown item, so both an absent and a first item yield null.
        return (index > 0) ? _loadedItems[index - 1] : null;
    }

    public T GetItemAfter(T item) {
        int index = _loadedItems.IndexOf(item);
        // Null when the item is absent or last.
        return (index > -1 && index < _loadedItems.Count - 1) ? _loadedItems[index + 1] : null;
    }

    protected virtual void OnFocusChanged(T item) {
    }

    protected virtual void WillDestroyItem(T item) {
    }

    /// <summary>
    /// Places the item to the right of the last one so that their half-widths touch. For example,
    /// widths 4 and 2 put the new centre 3 units right of the previous one. The first item goes at
    /// Container's position, and y and z follow the previous item.
    /// </summary>
    protected T AppendItem(T item) {
        if(_loadedItems.Count == 0) {
            item.transform.position = Container.transform.position;
        } else {
            var previous = _loadedItems[_loadedItems.Count - 1];
            Vector2 dimensions_previous = GetItemDimensions(previous);
            Vector2 dimensions_new = GetItemDimensions(item);
            float min_distance_2d = dimensions_previous.x * 0.5f + dimensions_new.x * 0.5f;
            item.transform.position = previous.transform.position + new Vector3(min_distance_2d, 0.0f, 0.0f);
        }
        _loadedItems.Add(item);
        return item;
    }

    /// <summary>
    /// Mirrors AppendItem on the left side and inserts the item at index 0, so the list order stays
    /// left to right as GetItemBefore and GetItemAfter expect.
    /// </summary>
    protected T PrependItem(T item) {
        if(_loadedItems.Count == 0) {
            item.transform.position = Container.transform.position;
        } else {
            var first_item = _loadedItems[0];
            Vector2 dimensions_first = GetItemDimensions(first_item);
            Vector2 dimensions_new = GetItemDimensions(item);
            float min_distance_2d = dimensions_first.x * 0.5f + dimensions_new.x * 0.5f;
            item.transform.position = first_item.transform.position + new Vector3(-min_distance_2d, 0.0f, 0.0f);
        }
        _loadedItems.Insert(0, item);
        return item;
    }

    private void OnSwipe(SwipeDetector.SwipeDirection direction) {
        if(_blockInput)
        {
        	return;
        }
        // A left swipe advances; any other direction goes back.
        if(direction == SwipeDetector.SwipeDirection.Left) {
            MoveNext();
        } else {
            MovePrevious();
        }
    }

    public virtual void MoveNext() {
        MoveNext(0.25f);
    }

    public virtual void MoveNext(float time) {
        if(!HasNext()) {
            return;
        }

        StartCoroutine(MoveNextCo(time));
    }

    private IEnumerator MoveNextCo(float time) {
        var routine = LoadNext();
        yield return StartCoroutine(routine);
        if(routine.Value != null) {
            _currentItem = routine.Value;
            StartCoroutine(MoveCamera(time));
        }
    }

    public virtual void MovePrevious() {
        MovePrevious(0.25f);
    }
    
    public virtual void MovePrevious(float time) {
        if(!HasPrevious()) {
            return;
        }

        StartCoroutine(MovePreviousCo(time));
    }

    private IEnumerator MovePreviousCo(float time) {
        var routine = LoadPrevious();
        yield return StartCoroutine(routine);
        if(routine.Value != null) {
            _currentItem = routine.Value;
            StartCoroutine(MoveCamera(time));
        }
    }

    public virtual void MoveToIndex(int index) {
        MoveToIndex(index, 0.25f);
    }

    public virtual void MoveToIndex(int index, float time) {
        if(!HasIndex(index)) {
            return;
        }

        StartCoroutine(MoveToIndexCo(index, time));
    }

    private IEnumerator MoveToIndexCo(int index, float time) {
        var routine = LoadIndex(index);
        yield return StartCoroutine(routine);
        if(routine.Value != null) {
            _currentItem = routine.Value;
            StartCoroutine(MoveCamera(time));
        }
    }

    /// <summary>
    /// Culled slots are nulled during the loop and removed afterwards, so indices stay valid while
    /// iterating. Visibility is tested against Camera.main, not CameraToMove.
    /// </summary>
    private void CleanupItems() {
        var planes = GeometryUtility.CalculateFrustumPlanes(Camera.main);
        for(int i = 0; i < _loadedItems.Count; i++) {
            var item = _loadedItems[i];
            if(IsGameObjectVisible(planes, item.gameObject)) {
                continue;
            }
            WillDestroyItem(item);
            Destroy(item.gameObject);
            _loadedItems[i] = null;
        }
        _loadedItems.RemoveAll(x => x == null);
    }

    /// <summary>
    /// An object is visible if any child renderer's bounds touch the frustum; one with no renderers
    /// counts as hidden.
    /// </summary>
    private bool IsGameObjectVisible(Plane[] planes, GameObject obj) {
        bool isRendererVisible = false;
        var renderers = obj.GetComponentsInChildren<Renderer>();
        foreach(var renderer in renderers) {
            if(GeometryUtility.TestPlanesAABB(planes, renderer.bounds)) {
                isRendererVisible = true;
                break;
            }
        }
        return isRendererVisible;
    }

    /// <summary>
    /// Focus is reported before the slide starts. The camera keeps its own z, and cleanup waits
    /// until the tween ends, so items passed mid-slide survive until then.
    /// </summary>
    private IEnumerator MoveCamera(float time) {
        _blockInput = true;
        OnFocusChanged(_currentItem);
        Vector3 destination = new Vector3(_currentItem.transform.position.x, _currentItem.transform.position.y, CameraToMove.transform.position.z);
        yield return StartCoroutine(iTween.MoveTo(CameraToMove.gameObject, 
            new Hashtable {
                {"position", destination},
                {"time", time},
                {"easetype", iTween.EaseType.easeInOutSine}
                }));
        CleanupItems();
        _blockInput = false;
    }
}
