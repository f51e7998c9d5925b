/*
 * Gives a UIButton visual feedback when it is pressed or disabled, by recolouring its renderer
 * material and, optionally, its sprite text. OnEnable caches the original material and text
 * colours once, then registers an input delegate and a value-changed delegate. OnPress switches to
 * the down colour on a press and back on any later event except NO_CHANGE. UpdateState recolours
 * the button for the disabled state, but skips this while the button is held down or temporarily
 * disabled. With TempDisableButtonAfterTap set, each tap also turns the collider off for
 * TempDisableTime seconds.
 */
using UnityEngine;

public class ButtonHandler : MonoBehaviour
{
	#region Variables
	private float ButtonColorModifier = 1f;
	
	private Color DownstateButtonColorBase = new Color(0.7f, 0.7f, 0.7f, 1);
	public float TextColorModifier = 0.5f;
	public Color DownstateTextColorBase = Color.black;
	public Vector3 ScaleModifier = new Vector3(0.8f, 0.8f, 1);
	public bool EnableScale = false;
	private bool EnableButtonColor = true;
	public bool EnableDisabledColor = true;
	public bool EnableTextColor = false;
	public bool EnableDisabledTextColor = true;
	
	public bool TempDisableButtonAfterTap = true;
	public float TempDisableTime = .15f;
	private bool _isTempDisabled;
	
	private UIButton _button;
	
	private Color _originalTextColor;
	private Color _downstateTextColor;
	private Color _originalButtonColor;
	private Color _downstateButtonColor;
	private Vector3 _originalButtonScale;
	private bool _isDown = false;
	private Material _originalMaterial;
	
	#endregion
	
	#region Events
	
	public void OnEnable()
	{
		if(_button == null)
		{
			_button = GetComponent<UIButton>();
			if(_button != null && _button.renderer != null)
				_originalMaterial = _button.renderer.sharedMaterial;
			
			if(_button.spriteText != null)
			{
				_originalTextColor = _button.spriteText.Color;
				// The down text colour is a blend: with a modifier of 0.5 and a black base, white
				// text (1,1,1) becomes (0.5,0.5,0.5).
				_downstateTextColor = Color.Lerp(_originalTextColor, DownstateTextColorBase, TextColorModifier);
			}
			else
			{
				EnableTextColor = false;
			}
			
			_originalButtonScale = _button.transform.localScale;
			_button.transform.localScale = _originalButtonScale;
		
			// The up colour is a fixed grey and is not read from the material; SetButtonColor
			// treats this exact value as the cue to put the cached original material back.
			_originalButtonColor = Color.grey;
			_downstateButtonColor = new Color(0.65f, 0.65f, 0.65f, 1);
		}
		
		// Delegates are added on every enable and removed in OnDisable, so each enable/disable
		// pair leaves one registration of each.
		_button.AddInputDelegate(OnPress);
		_button.AddValueChangedDelegate(OnValueChanged);
		UpdateState();
	}
	
	public void OnDisable()
	{
		_button.RemoveInputDelegate(OnPress);
		_button.RemoveValueChangedDelegate(OnValueChanged);
		
		if(_button != null)
		{
			HandleUpstate();
			_button.transform.localScale = _originalButtonScale;
		}
	}
	
	private void OnValueChanged(IUIObject obj) {
		UpdateState();
	}
	
	private void UpdateState() {
		
		// While the button is held, the press colour wins; HandleUpstate puts the normal colour
		// back and clears _isDown.
		if(_isDown)
			return;
		
		if(EnableDisabledColor && !_isTempDisabled) {
			Color c = (_button.controlState == UIButton.CONTROL_STATE.DISABLED) ? _downstateButtonColor : _originalButtonColor;
			SetButtonColor(c);
			
			if(_button.spriteText != null && EnableDisabledTextColor) {
				_button.spriteText.Color = _button.controlState == UIButton.CONTROL_STATE.DISABLED ? _downstateTextColor : _originalTextColor;
			}
		}
		
	}
	
	private void OnPress(ref POINTER_INFO ptr)
	{
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			if(TempDisableButtonAfterTap)
			{
				_isTempDisabled = true;
				_button.collider.enabled = false;
				// Invoke finds the method by name, so this string must match UndoTempDisable;
				// until then the disabled collider stops further taps from arriving.
				Invoke("UndoTempDisable", TempDisableTime);
			}
			HandleDownstate();
		}
		else if(ptr.evt != POINTER_INFO.INPUT_EVENT.NO_CHANGE)
		{
			// A release or any other real event restores the colour only if a press was seen
			// first.
			if(_isDown)
				HandleUpstate();
		}
	}
	
	private void UndoTempDisable()
	{
		_button.collider.enabled = true;
		_isTempDisabled = false;
	}
	
	private void HandleDownstate()
	{
		if(EnableButtonColor)
		{
			SetButtonColor(_downstateButtonColor);
		}
	 
		_isDown = true;
	}
	
	private void HandleUpstate()
	{
		if(EnableButtonColor)
		{
			SetButtonColor(_originalButtonColor);
		}
		
		_isDown = false;
	}

	private void SetButtonColor(Color c)
	{
		// Restoring the shared original material drops the per-renderer copy that reading
		// .material creates; any other colour tints that copy.
		if(c == _originalButtonColor) {
			_button.renderer.material = _originalMaterial;
		} else {
			_button.renderer.material.color = c;
		}
	}

	public void SetIsTempDisabled(bool isTempDisabled)
	{
		_isTempDisabled = isTempDisabled;
	}
	
	public void PulseDownStateColor()
	{
		// Darker than the normal down colour (0.35 against 0.65), and it stays until the next
		// SetButtonColor call.
		Color downState = new Color(0.35f, 0.35f, 0.35f, 1);
		SetButtonColor(downState);
	}
	
	#endregion
}
