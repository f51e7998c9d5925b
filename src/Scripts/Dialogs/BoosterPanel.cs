using System.Collections;
using UnityEngine;

/// <summary>
/// One booster choice in the level info dialog: shows how many the player owns and whether it is picked
/// for the next game. Its button reports taps to Callback with this panel as the button's Data.
/// </summary>
public class BoosterPanel : MonoBehaviour
{
    public enum PanelState
    {
        INACTIVE,   // none owned: a tap offers to buy one
        AVAILABLE,
        SELECTED,
        TUTORIAL,   // picked for free while the booster is being taught
        LOCKED
    }

    public BoosterType BoosterType;
    public UIButton Button;
    public SpriteText CountText;
    public GameObject SelectedIcon;
    public GameObject BuyIcon;
    public GameObject LockIcon;

    public EZInputDelegate Callback;

    public PanelState State { get; private set; }

    public void Awake()
    {
        Button.Data = this;
        Button.SetInputDelegate(OnButtonInput);
        if (Account.Instance != null)
        {
            SetBoosterCount(Account.Instance.PrivateData.GetBoosterCount(BoosterType));
        }
    }

    private void OnButtonInput(ref POINTER_INFO ptr)
    {
        if (Callback != null && State != PanelState.LOCKED)
        {
            Callback(ref ptr);
        }
    }

    public void SetBoosterCount(int count)
    {
        CountText.Text = count.ToString();
        if (State == PanelState.TUTORIAL || State == PanelState.LOCKED)
        {
            return;
        }
        if (count <= 0)
        {
            SetState(PanelState.INACTIVE);
        }
        else if (State == PanelState.INACTIVE)
        {
            SetState(PanelState.AVAILABLE);
        }
    }

    /// <summary>
    /// Picks or unpicks the booster.
    /// </summary>
    public void OnClick()
    {
        if (State == PanelState.AVAILABLE)
        {
            SetState(PanelState.SELECTED);
        }
        else if (State == PanelState.SELECTED)
        {
            SetState(PanelState.AVAILABLE);
        }
    }

    /// <summary>
    /// Picks the booster for free and draws the eye to it.
    /// </summary>
    public IEnumerator TutorializePanel()
    {
        SetState(PanelState.TUTORIAL);
        yield return StartCoroutine(iTween.PunchScale(gameObject, Vector3.one * 0.3f, 1f));
    }

    public void LockPanel()
    {
        SetState(PanelState.LOCKED);
    }

    private void SetState(PanelState state)
    {
        State = state;
        SelectedIcon.SetActive(state == PanelState.SELECTED || state == PanelState.TUTORIAL);
        BuyIcon.SetActive(state == PanelState.INACTIVE);
        LockIcon.SetActive(state == PanelState.LOCKED);
        CountText.gameObject.SetActive(state != PanelState.LOCKED && state != PanelState.INACTIVE);
    }
}
