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
// that draw to the screen and whose culling mask holds its layer, the highest depth, the main camera first of equals), a
// release over that control taps it.
public class UIManager
{
    public static readonly UIManager instance = new UIManager();
    IKeyFocusable m_focus;
    AutoSpriteControlBase m_pressed;

    public void PointerDown(Vector3 screenPosition)
    {
        m_pressed = ControlAt(screenPosition);
        if (m_pressed == null) return;
        Send(m_pressed, POINTER_INFO.INPUT_EVENT.PRESS);
    }

    public void PointerUp(Vector3 screenPosition)
    {
        AutoSpriteControlBase pressed = m_pressed;
        m_pressed = null;
        if (pressed == null) return;
        Send(pressed, ControlAt(screenPosition) == pressed ? POINTER_INFO.INPUT_EVENT.TAP : POINTER_INFO.INPUT_EVENT.RELEASE);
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
        Camera[] cameras = Object.FindObjectsOfType<Camera>().Where(k => k.enabled && k.targetTexture == null)
            .OrderByDescending(k => k.depth).ThenBy(k => k.CompareTag("MainCamera") ? 0 : 1).ToArray();
        AutoSpriteControlBase hit = null;
        float nearest = float.MaxValue;
        foreach (AutoSpriteControlBase c in Object.FindObjectsOfType<AutoSpriteControlBase>())
        {
            if (!c.controlIsEnabled || c.IsHidden() || !c.enabled || (rayMask & (1 << c.gameObject.layer)) == 0 || c.width <= 0f || c.height <= 0f) continue;
            Camera cam = cameras.FirstOrDefault(k => (k.cullingMask & (1 << c.gameObject.layer)) != 0);
            if (cam == null) continue;
            Vector3 half = new Vector3(c.width / 2f, c.height / 2f, 0f);
            Vector3 min = cam.WorldToScreenPoint(c.transform.TransformPoint(-half));
            Vector3 max = cam.WorldToScreenPoint(c.transform.TransformPoint(half));
            if (screenPosition.x < Mathf.Min(min.x, max.x) || screenPosition.x > Mathf.Max(min.x, max.x)
                || screenPosition.y < Mathf.Min(min.y, max.y) || screenPosition.y > Mathf.Max(min.y, max.y)) continue;
            float depth = c.transform.position.z;
            if (depth < nearest) { nearest = depth; hit = c; }
        }
        return hit;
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
