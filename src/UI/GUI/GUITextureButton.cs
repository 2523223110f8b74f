/*
 * Makes a GUITexture act as a button. SetPressed tweens its scale with iTween to show a press,
 * raises PressedEvent or ReleasedEvent, and then stores the new state; SetSelected raises
 * SelectedEvent and then releases the button.
 */
using System;
using UnityEngine;

public class GUITextureButton : MonoBehaviour
{
	public float pressedScaleX;
	public float pressedScaleY;
	public bool isPressed;
	public bool isToucheable = true;
	public float pressedScaleDuration = 0.9f;
	
	public delegate void EventHandler( GUITextureButton button );
	
	public event EventHandler SelectedEvent;
	public event EventHandler PressedEvent;
	public event EventHandler ReleasedEvent;
	
	void Start()
	{
	}					 

	public void SetPressed( bool pressed ) 
	{
		// A zero in either pressed scale skips the animation, but the events still fire.
		if( pressedScaleX != 0 && pressedScaleY != 0 )
		{
			if( pressed && !isPressed )
			{
				float maxHeight = Screen.height;
				float maxWidth = Screen.width;
				
				float curWidth = GetComponent<GUITexture>().pixelInset.width;
				float curHeight = GetComponent<GUITexture>().pixelInset.height;
				
				float widthRatio = curWidth / maxWidth;
				float heightRatio = curHeight / maxHeight;
				
				// This gives a negative scale offset in proportion to the inset's share of the
				// screen; for example, a 200-pixel inset on an 800-pixel screen with pressedScaleX
				// 0.8 gives -0.25*0.2 = -0.05.
				float shrinkX = (-1.0f) * widthRatio * (1 - pressedScaleX);
				float shrinkY = (-1.0f) * heightRatio * (1 - pressedScaleY);
				
				iTween.ScaleTo(gameObject, new Vector3( shrinkX, shrinkY, gameObject.transform.localScale.z), pressedScaleDuration);
			}
			else
			if( !pressed && isPressed )
			{
				iTween.ScaleTo(gameObject, new Vector3( 0, 0, gameObject.transform.localScale.z), pressedScaleDuration);
			}
		}
		
		if( pressed && PressedEvent != null )
			PressedEvent( this );
		
		if( !pressed && ReleasedEvent != null )
			ReleasedEvent( this );
		
		// The state is stored last so the checks above compare against the previous state; a
		// repeated press raises PressedEvent again but skips the tween.
		isPressed = pressed;
	}
	
	public void SetSelected()
	{
		if( SelectedEvent != null )
		   SelectedEvent( this );
		
		SetPressed( false );
	}
	
	public bool IsPressed()
	{
		return isPressed;
	}
}
