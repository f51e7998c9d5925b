/*
 * Plays a named audio clip whenever the IUIObject control on the same object is tapped, adding its
 * input handler while enabled and removing it while disabled.
 */
using UnityEngine;

public class PlayOnControlTap : MonoBehaviour
{	
	public string ClipName = "ButtonTap";
	
	public void OnEnable()
	{
		// An empty clip name turns the feature off, so no delegate is added here or removed later.
		if( string.IsNullOrEmpty( ClipName ) )
		{
			return;
		}
		IUIObject control = GetComponent( typeof( IUIObject ) ) as IUIObject;
		if( control != null ) 
		{
			control.AddInputDelegate( new EZInputDelegate( OnInput ) );
		}
	}
	
	public void OnDisable()
	{
		if( string.IsNullOrEmpty( ClipName ) )
		{
			return;
		}
		IUIObject control = GetComponent( typeof( IUIObject ) ) as IUIObject;
		if( control != null ) 
		{
			control.RemoveInputDelegate( OnInput );
		}
	}
	
	private void OnInput( ref POINTER_INFO ptr )
	{
		if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
		{
			GlobalAudio.Play( ClipName );
		}
	}
}
