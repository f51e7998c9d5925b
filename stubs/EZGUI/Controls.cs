// Stand-in for Anbsoft EZ GUI's controls (POINTER_INFO, IUIObject, UIButton, UIActionBtn, UIStateToggleBtn, UIProgressBar); outside library, Unity is not run here.
using System;
using UnityEngine;

// What one pointer event on a control is.
public struct POINTER_INFO
{
    public enum INPUT_EVENT { NO_CHANGE, PRESS, RELEASE, TAP, MOVE }

    public INPUT_EVENT evt;
    public IUIObject targetObj;
}

public delegate void EZInputDelegate(ref POINTER_INFO ptr);
public delegate void EZValueChangedDelegate(IUIObject obj);

public interface IEZDragDrop
{
    object Data { get; set; }
}

public interface IUIObject : IEZDragDrop
{
    GameObject gameObject { get; }
    Transform transform { get; }
    void AddInputDelegate(EZInputDelegate del);
    void RemoveInputDelegate(EZInputDelegate del);
}

// A sprite the player can press: hands each pointer event to its input delegates, and on a tap
// invokes methodToInvoke on scriptWithMethodToInvoke and calls its value-changed delegates.
public abstract class AutoSpriteControlBase : AutoSpriteBase, IUIObject
{
    public object data;
    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";
    [SerializeField] bool m_controlIsEnabled = true;
    [SerializeField] SpriteText m_spriteText;
    EZInputDelegate m_input;
    EZValueChangedDelegate m_changed;

    public object Data { get { return data; } set { data = value; } }
    public bool controlIsEnabled { get { return m_controlIsEnabled; } set { m_controlIsEnabled = value; } }
    public SpriteText spriteText { get { return m_spriteText != null ? m_spriteText : (m_spriteText = GetComponentInChildren<SpriteText>()); } set { m_spriteText = value; } }

    public void SetInputDelegate(EZInputDelegate del) { m_input = del; }
    public void AddInputDelegate(EZInputDelegate del) { m_input += del; }
    public void RemoveInputDelegate(EZInputDelegate del) { m_input -= del; }
    public void SetValueChangedDelegate(EZValueChangedDelegate del) { m_changed = del; }
    public void AddValueChangedDelegate(EZValueChangedDelegate del) { m_changed += del; }
    public void RemoveValueChangedDelegate(EZValueChangedDelegate del) { m_changed -= del; }

    // The player's press and release on the control: PRESS then TAP.
    public void Tap()
    {
        var ptr = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS };
        OnInput(ref ptr);
        ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
        OnInput(ref ptr);
    }

    // One pointer event; a disabled, hidden or inactive control takes none.
    public virtual void OnInput(ref POINTER_INFO ptr)
    {
        if (!m_controlIsEnabled || IsHidden() || !isActiveAndEnabled) return;
        ptr.targetObj = this;
        if (m_input != null) m_input(ref ptr);
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) OnTapped();
    }

    protected virtual void OnTapped()
    {
        // Here the method is always invoked on a tap and with no delay. In EZ GUI, UIButton picks
        // the event from its whenToInvoke field and waits its delay field first.
        if (scriptWithMethodToInvoke != null && !string.IsNullOrEmpty(methodToInvoke))
            scriptWithMethodToInvoke.Invoke(methodToInvoke, 0f);
        ValueChanged();
    }

    protected void ValueChanged() { if (m_changed != null) m_changed(this); }
}

public class UIButton : AutoSpriteControlBase
{
    public enum CONTROL_STATE { NORMAL, OVER, ACTIVE, DISABLED }

    CONTROL_STATE m_state;

    public CONTROL_STATE controlState { get { return controlIsEnabled ? m_state : CONTROL_STATE.DISABLED; } }

    public override void OnInput(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS) m_state = CONTROL_STATE.ACTIVE;
        else if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE) m_state = CONTROL_STATE.NORMAL;
        base.OnInput(ref ptr);
    }
}

public class UIActionBtn : UIButton { }

// A button with named states; a tap moves it to its next state unless toggling is turned off.
public class UIStateToggleBtn : AutoSpriteControlBase
{
    public string[] states = new string[0];
    [SerializeField] int m_state;
    bool m_toggleEnabled = true;

    public int StateNum { get { return m_state; } }
    public string StateName { get { return m_state < states.Length ? states[m_state] : null; } }

    // A state the placeholder was not built with is added to its states.
    public void SetToggleState(string stateName)
    {
        int i = Array.IndexOf(states, stateName);
        if (i < 0)
        {
            Array.Resize(ref states, states.Length + 1);
            i = states.Length - 1;
            states[i] = stateName;
        }
        m_state = i;
    }

    public void ToggleState() { if (states.Length > 0) m_state = (m_state + 1) % states.Length; }
    public void EnableToggleState(bool status) { m_toggleEnabled = status; }

    protected override void OnTapped()
    {
        if (m_toggleEnabled) ToggleState();
        base.OnTapped();
    }
}

public class UIProgressBar : AutoSpriteControlBase
{
    [SerializeField] float m_value;

    public float Value { get { return m_value; } set { m_value = Mathf.Clamp01(value); } }
}
