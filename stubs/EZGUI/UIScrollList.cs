// Stand-in for Anbsoft EZ GUI's UIScrollList, IUIListObject and UIListItemContainer (outside library; Unity is not run here).
using System.Collections.Generic;
using UnityEngine;

public interface IUIListObject : IUIObject
{
    UIScrollList GetScrollList();
    void SetList(UIScrollList list);
}

// A list of rows made from prefabs, kept under the list's object on its layer, one below the other from the list's
// origin down, each as tall as the sprites and controls in it.
public class UIScrollList : MonoBehaviour
{
    public float scrollWheelFactor = 100f;
    readonly List<IUIListObject> m_items = new List<IUIListObject>();
    float m_end;   // the top of the next row: the bottom of the last

    public int Count { get { return m_items.Count; } }
    public float ScrollPosition { get; private set; }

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
        go.transform.localPosition = new Vector3(at.x, m_end - top, at.z);
        m_end -= top - bottom;
        item.SetList(this);
        m_items.Add(item);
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
        m_end = 0f;
        ScrollPosition = 0f;
    }

    static void SetLayer(Transform t, int layer)
    {
        t.gameObject.layer = layer;
        foreach (Transform child in t) SetLayer(child, layer);
    }

    public void ScrollToItem(int index, float scrollTime)
    {
        if (index >= 0 && index < m_items.Count) ScrollPosition = m_items.Count > 1 ? (float)index / (m_items.Count - 1) : 0f;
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
