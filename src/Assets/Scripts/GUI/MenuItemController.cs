/*
 * Drives one pressable menu item through highlight, press and release by moving it along z with
 * iTween, then returning it to a recorded local position. SetStartPosition must run before
 * SetUnPressed, SetReleased or StopAnimations can restore anything, because release tweens back to
 * that stored position. SetReleased raises SelectedEvent at once when activateOnRelease is true;
 * otherwise ReleaseComplete raises it when the return tween finishes.
 */
using UnityEngine;
using System.Collections;
using System;

public class MenuItemController : MonoBehaviour {

	
	public delegate void EventHandler(MenuItemController menuItemController);
	public event EventHandler SelectedEvent;
	
	private Vector3? startPosition;
	public float pressTime;
	
	protected bool isPressed;
	protected bool isHighlighted;
	public bool isPresseable = true;
	public bool activateOnRelease = true;
	
	// Start is called just before any of the Update methods is called the first time.
	void Start () {
		
	}
	
	public void SetStartPosition() {
		startPosition = transform.localPosition;
	}
	
	public void SetHighlighted() {
		
		if (! isHighlighted) {
			// The flag makes the 0.3 offset toward the camera apply once, so repeated highlight
			// calls don't stack; SetUnPressed clears the flag and tweens back to the start
			// position.
			iTween.MoveAdd(gameObject, new Vector3(0, 0, -0.3f), 0.2f);
		}
		
		isHighlighted = true;
	}
	
 
	
	public bool IsHighlighted() {
		return isHighlighted;
	}
	

	public void SetUnPressed(string oncompletefunction = null) {
		
		if (startPosition == null) {
			Debug.LogError("startposition is not set.");
			return;
		}
		
		isPressed = false;
		isHighlighted = false;

		AnimateReleased(oncompletefunction);
	}
	
	public void SetPressed(bool animate = true) {
		
		if (!isPresseable) {
			return;
		}
		
		// A second press before release is ignored, so the 0.4 push and pressTime are applied once
		// per press.
		if (isPressed) {
			return;
		}
		
		isPressed = true;
		pressTime = Time.time;
		 
		
		AnimatePressed(animate);
	}
	
	
	public virtual void AnimatePressed(bool animate = true) {
		float pushZ = 0.4f;
		Vector3 v = new Vector3(0f, 0f, pushZ);
		if (animate) {
			iTween.MoveAdd(gameObject, v, 0.25f);
		} else {
			// Without animation the offset is added to the world position at once, while release
			// restores a local position.
			gameObject.transform.position += v;
		}
	}
	
	
	public virtual void AnimateReleased(string oncompletefunction = null) {
		
		Hashtable ht = new Hashtable();
		ht.Add("position", startPosition);
		ht.Add("time", 0.2f);
		ht.Add("islocal", true);
		if (oncompletefunction != null) {
			// iTween calls the method with this name on this gameObject when the tween ends;
			// SetReleased passes ReleaseComplete.
			ht.Add("oncompletetarget", gameObject);
			ht.Add("oncomplete", oncompletefunction);
		}
		iTween.MoveTo(gameObject, ht);
	}
	
	public void SetReleased() {
		SetUnPressed("ReleaseComplete");
		if (activateOnRelease && SelectedEvent != null) {
			SelectedEvent(this);
		}
	}
	
	/// <summary>
	/// Reached only by name through iTween's oncomplete callback.
	/// </summary>
	private void ReleaseComplete() {
		if (!activateOnRelease && SelectedEvent != null) {
			SelectedEvent(this);
		}
	}
	public bool IsPressed() {
		return isPressed;
	}
	
	public virtual void StopAnimations() {
		if (startPosition != null) {
			// Cancels running tweens and snaps back; nothing happens until SetStartPosition has
			// run.
			iTween.Stop(gameObject);
			gameObject.transform.localPosition = (Vector3)startPosition;
		}
	}
}
