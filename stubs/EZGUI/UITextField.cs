// Stand-in for Anbsoft EZ GUI's UITextField, IKeyFocusable and UIManager's keyboard focus and pointer (outside library;
// Unity is not run here).
using System.Linq;
using UnityEngine;

public interface IKeyFocusable
{
    void GotFocus();
    void Commit();
}

// Holds which control has the keyboard, and takes the host's pointer: a press goes to the nearest control under it
// (on a layer of rayMask, within its width and height seen through the camera that draws it last: of the enabled cameras
// that draw to the screen and whose culling mask holds its layer, the highest depth, the main camera first of equals; in a
// scroll list, within its viewable area too), a release over that control taps it. A move of a press on a scroll list's row
// drags the list's rows along, and its release taps nothing.
public class UIManager
{
    public static readonly UIManager instance = new UIManager();
    IKeyFocusable m_focus;
    AutoSpriteControlBase m_pressed;
    Vector3 m_pointer;
    bool m_dragged;

    public void PointerDown(Vector3 screenPosition)
    {
        m_pressed = ControlAt(screenPosition);
        m_pointer = screenPosition;
        m_dragged = false;
        if (m_pressed == null) return;
        Send(m_pressed, POINTER_INFO.INPUT_EVENT.PRESS);
    }

    public void PointerUp(Vector3 screenPosition)
    {
        AutoSpriteControlBase pressed = m_pressed;
        m_pressed = null;
        if (pressed == null) return;
        Send(pressed, !m_dragged && ControlAt(screenPosition) == pressed ? POINTER_INFO.INPUT_EVENT.TAP : POINTER_INFO.INPUT_EVENT.RELEASE);
    }

    public void PointerMove(Vector3 screenPosition)
    {
        UIScrollList list = m_pressed == null ? null : UIScrollList.Of(m_pressed.transform);
        if (list == null) return;
        Camera cam = CameraOf(Cameras(), m_pressed.gameObject);
        list.ScrollBy(list.transform.InverseTransformPoint(cam.ScreenToWorldPoint(screenPosition)).y
            - list.transform.InverseTransformPoint(cam.ScreenToWorldPoint(m_pointer)).y);
        m_pointer = screenPosition;
        m_dragged = true;
    }

    // The control's input, as UIManager's Update hands it on: an exception is logged, as Unity does, and play goes on.
    static void Send(AutoSpriteControlBase control, POINTER_INFO.INPUT_EVENT evt)
    {
        var ptr = new POINTER_INFO { evt = evt };
        try { control.OnInput(ref ptr); }
        catch (System.Exception e) { Debug.LogException(e); }
    }

    public AutoSpriteControlBase ControlAt(Vector3 screenPosition)
    {
        Camera[] cameras = Cameras();
        AutoSpriteControlBase hit = null;
        float nearest = float.MaxValue;
        foreach (AutoSpriteControlBase c in Object.FindObjectsOfType<AutoSpriteControlBase>())
        {
            if (!c.controlIsEnabled || c.IsHidden() || !c.enabled || (rayMask & (1 << c.gameObject.layer)) == 0 || c.width <= 0f || c.height <= 0f) continue;
            Camera cam = CameraOf(cameras, c.gameObject);
            UIScrollList list = UIScrollList.Of(c.transform);
            if (cam == null || !Within(cam, c.transform, new Vector2(c.width, c.height), screenPosition)
                || list != null && list.viewableArea.y > 0f && !Within(cam, list.transform, list.viewableArea, screenPosition)) continue;
            float depth = c.transform.position.z;
            if (depth < nearest) { nearest = depth; hit = c; }
        }
        return hit;
    }

    // The enabled cameras that draw to the screen, the one drawn last first (the main camera first of equals).
    static Camera[] Cameras()
    {
        return Object.FindObjectsOfType<Camera>().Where(k => k.enabled && k.targetTexture == null)
            .OrderByDescending(k => k.depth).ThenBy(k => k.CompareTag("MainCamera") ? 0 : 1).ToArray();
    }

    // Of those cameras, the one that draws the object last.
    static Camera CameraOf(Camera[] cameras, GameObject go) { return cameras.FirstOrDefault(k => (k.cullingMask & (1 << go.layer)) != 0); }

    // Whether the screen position falls within the size, centred on the transform, as the camera shows it.
    static bool Within(Camera cam, Transform t, Vector2 size, Vector3 screenPosition)
    {
        Vector3 min = cam.WorldToScreenPoint(t.TransformPoint(-size / 2f)), max = cam.WorldToScreenPoint(t.TransformPoint(size / 2f));
        return screenPosition.x >= Mathf.Min(min.x, max.x) && screenPosition.x <= Mathf.Max(min.x, max.x)
            && screenPosition.y >= Mathf.Min(min.y, max.y) && screenPosition.y <= Mathf.Max(min.y, max.y);
    }

    // The layers whose controls take input.
    public int rayMask = -1;

    public IKeyFocusable FocusObject
    {
        get { return m_focus; }
        set
        {
            m_focus = value;
            if (value != null) value.GotFocus();
        }
    }
}

// A text input: a tap focuses it, the player's typing changes its text, Commit ends the entry.
public class UITextField : AutoSpriteControlBase, IKeyFocusable
{
    public delegate void FocusDelegate(UITextField field);
    public delegate void CommitDelegate(IKeyFocusable control);

    [SerializeField] string m_text = "";
    FocusDelegate m_focus;
    CommitDelegate m_commit;

    public string Text
    {
        get { return m_text; }
        set
        {
            m_text = value ?? "";
            if (spriteText != null) spriteText.Text = m_text;
        }
    }

    public void AddFocusDelegate(FocusDelegate del) { m_focus += del; }
    public void AddCommitDelegate(CommitDelegate del) { m_commit += del; }

    public void GotFocus() { if (m_focus != null) m_focus(this); }
    public void Commit() { if (m_commit != null) m_commit(this); }

    // The player types: the text grows and the value-changed delegates hear of it.
    public void Type(string chars)
    {
        Text = m_text + chars;
        ValueChanged();
    }

    protected override void OnTapped() { UIManager.instance.FocusObject = this; }
}
