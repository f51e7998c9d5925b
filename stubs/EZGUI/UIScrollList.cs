// Stand-in for Anbsoft EZ GUI's UIScrollList, IUIListObject and UIListItemContainer (outside library; Unity is not run here).
using System.Collections.Generic;
using UnityEngine;

public interface IUIListObject : IUIObject
{
    UIScrollList GetScrollList();
    void SetList(UIScrollList list);
}

// A list of rows made from prefabs, kept under the list's object on its layer, one below the other from the top of its
// viewable area (centred on the list's object; with none, from the object) down, each as tall as the sprites and controls
// in it. Only the rows within the viewable area show: a row wholly outside it is hidden, and a control takes a tap only
// within it (UIManager). A drag on a row scrolls the rows (as far as the last row's bottom at the area's bottom), and
// ScrollToItem brings a row to the area's top, as far as the rows go.
public class UIScrollList : MonoBehaviour
{
    public Vector2 viewableArea;
    public float scrollWheelFactor = 100f;
    readonly List<IUIListObject> m_items = new List<IUIListObject>();
    readonly List<float> m_tops = new List<float>();   // each row's top below the first's
    float m_end;      // the top of the next row below the first's: the bottom of the last
    float m_scroll;   // how far the rows are scrolled up

    public int Count { get { return m_items.Count; } }

    // Makes a row from the prefab; a prefab without a list item gets a container first, so the row's scripts find it.
    public IUIListObject CreateItem(GameObject prefab)
    {
        if (prefab.GetComponent(typeof(IUIListObject)) == null) prefab.AddComponent<UIListItemContainer>();
        var go = (GameObject)Instantiate(prefab);
        var item = (IUIListObject)go.GetComponent(typeof(IUIListObject));
        go.transform.SetParent(transform, false);
        SetLayer(go.transform, gameObject.layer);
        float top = 0f, bottom = 0f;
        foreach (SpriteRoot sprite in go.GetComponentsInChildren<SpriteRoot>(true))
        {
            float y = 0f;
            for (Transform t = sprite.transform; t != go.transform; t = t.parent) y += t.localPosition.y;
            top = Mathf.Max(top, y + sprite.height / 2f);
            bottom = Mathf.Min(bottom, y - sprite.height / 2f);
        }
        Vector3 at = go.transform.localPosition;
        go.transform.localPosition = new Vector3(at.x, viewableArea.y / 2f + m_end + m_scroll - top, at.z);
        m_tops.Add(m_end);
        m_end -= top - bottom;
        item.SetList(this);
        m_items.Add(item);
        Clip();
        return item;
    }

    public IUIListObject GetItem(int index) { return index >= 0 && index < m_items.Count ? m_items[index] : null; }

    public void ClearList(bool doDestroy)
    {
        foreach (IUIListObject item in m_items)
        {
            if (doDestroy) Destroy(item.gameObject);
            else item.gameObject.transform.SetParent(null);
        }
        m_items.Clear();
        m_tops.Clear();
        m_end = 0f;
        m_scroll = 0f;
    }

    static void SetLayer(Transform t, int layer)
    {
        t.gameObject.layer = layer;
        foreach (Transform child in t) SetLayer(child, layer);
    }

    // Moves the rows up by the distance (down if negative), no further than the ends of the rows allow.
    public void ScrollBy(float distance)
    {
        float scroll = Mathf.Clamp(m_scroll + distance, 0f, Mathf.Max(0f, -m_end - viewableArea.y));
        foreach (IUIListObject item in m_items) item.transform.localPosition += new Vector3(0f, scroll - m_scroll, 0f);
        m_scroll = scroll;
        Clip();
    }

    // Hides the sprites of each row wholly outside the viewable area, and shows the others'.
    void Clip()
    {
        if (viewableArea.y <= 0f) return;
        for (int i = 0; i < m_items.Count; i++)
        {
            float top = m_tops[i] + m_scroll, bottom = (i + 1 < m_tops.Count ? m_tops[i + 1] : m_end) + m_scroll;
            bool hidden = bottom >= 0f || top <= -viewableArea.y;
            foreach (SpriteRoot sprite in m_items[i].gameObject.GetComponentsInChildren<SpriteRoot>(true)) sprite.Hide(hidden);
        }
    }

    // The list that the object's row belongs to, if any.
    public static UIScrollList Of(Transform t)
    {
        UIScrollList list = null;
        for (; t != null && list == null; t = t.parent) list = t.GetComponent<UIScrollList>();
        return list;
    }

    public void ScrollToItem(int index, float scrollTime)
    {
        if (index >= 0 && index < m_items.Count) ScrollBy(-m_tops[index] - m_scroll);
    }

    public void ScrollToItem(IUIListObject item, float scrollTime) { ScrollToItem(m_items.IndexOf(item), scrollTime); }
}

// A row of a scroll list that holds other controls.
public class UIListItemContainer : MonoBehaviour, IUIListObject
{
    public object data;
    UIScrollList m_list;
    EZInputDelegate m_input;

    public object Data { get { return data; } set { data = value; } }
    public UIScrollList GetScrollList() { return m_list; }
    public void SetList(UIScrollList list) { m_list = list; }
    public void AddInputDelegate(EZInputDelegate del) { m_input += del; }
    public void RemoveInputDelegate(EZInputDelegate del) { m_input -= del; }

    public void OnInput(ref POINTER_INFO ptr)
    {
        ptr.targetObj = this;
        if (m_input != null) m_input(ref ptr);
    }
}
