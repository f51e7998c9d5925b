// Stand-in for Anbsoft EZ GUI's UITextField, IKeyFocusable and UIManager's keyboard focus (outside library; Unity is not run here).
using UnityEngine;

public interface IKeyFocusable
{
    void GotFocus();
    void Commit();
}

// Holds which control has the keyboard.
public class UIManager
{
    public static readonly UIManager instance = new UIManager();
    IKeyFocusable m_focus;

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
