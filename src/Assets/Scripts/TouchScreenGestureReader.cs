using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Turns raw touches into press, move, tap and release callbacks, keyed by finger id. Handlers run
/// in registration order and are never unregistered.
/// </summary>
public class TouchScreenGestureReader : MonoBehaviour
{
	public float tapMoveLimitInMM = 3.0f;
	/// <summary>
	/// This limit is in pixels. Start overwrites it from tapMoveLimitInMM using the screen density.
	/// </summary>
	float tapMoveLimit = 10.0f;
	public float singleTapTimeLimit = 0.2f;
	public float doubleTapTimeLimit = 0.25f;

	Dictionary<int, GestureInfo> activeGestures = new Dictionary<int, GestureInfo>();

	public delegate void PressHandler(int fingerId, GestureInfo gestureInfo);
	public delegate void ReleaseHandler(int fingerId, GestureInfo gestureInfo);
	public delegate void MoveHandler(int fingerId, GestureInfo gestureInfo);
	public delegate void TapHandler(int fingerId, int tapCount, GestureInfo gestureInfo);

	List<PressHandler> pressHandlers = new List<PressHandler>();
	List<MoveHandler> moveHandlers = new List<MoveHandler>();
	List<TapHandler> tapHandlers = new List<TapHandler>();
	List<ReleaseHandler> releaseHandlers = new List<ReleaseHandler>();

	/// <summary>
	/// Register a callback for when touch begins.
	/// </summary>
	/// <param name="handler">The callback to register.</param>
	public void RegisterPressHandler(PressHandler handler)
	{
		pressHandlers.Add(handler);
	}

	/// <summary>
	/// Register a callback for when touch ends.
	/// </summary>
	/// <param name="handler">The callback to register.</param>
	public void RegisterReleaseHandler(ReleaseHandler handler)
	{
		releaseHandlers.Add(handler);
	}

	/// <summary>
	/// Register a callback for when a touch moves.
	/// </summary>
	/// <param name="handler">The callback to register.</param>
	public void RegisterMoveHandler(MoveHandler handler)
	{
		moveHandlers.Add(handler);
	}

	/// <summary>
	/// Register a callback for when a tap ends.
	/// </summary>
	/// <param name="handler">The callback to register.</param>
	public void RegisterTapHandler(TapHandler handler)
	{
		tapHandlers.Add(handler);
	}



	// Use this for initialization
	void Start()
	{
		float dotsPerInch = Screen.dpi;
		// Screen.dpi reports 0 when the density is unknown. With the 219 fallback, 219 / 25.4 ≈
		// 8.62 pixels per mm, times 3 mm gives a limit of about 25.9 pixels.
		if(dotsPerInch == 0.0f) {
			dotsPerInch = 219.0f;   // default to iPhone
		}
		float mmPerInch = 25.4f;
		float dotsPerMm = dotsPerInch/mmPerInch;
		tapMoveLimit = dotsPerMm * tapMoveLimitInMM;
	}

	void Update()
	{
		foreach(Touch touch in Input.touches) {
			switch(touch.phase) {
			case TouchPhase.Began:
				// A touch that begins over an IMGUI control is ignored for its whole life, because
				// the later phases act only on fingers in activeGestures.
				if(GUIUtility.hotControl != 0) continue; // The touch reacts to an UI element

				// A repeated Began for a finger already being tracked keeps the original start
				// time and start position.
				if(activeGestures.ContainsKey(touch.fingerId))
					continue;
				GestureInfo gesture = new GestureInfo();
				gesture.startTime = Time.time;
				gesture.firstTouch = touch;
				gesture.lastTouch = touch;
				activeGestures.Add(touch.fingerId, gesture);
				HandleTouchPressed(touch, gesture);
				break;
			case TouchPhase.Moved:
				HandleMove(touch);
				break;
			case TouchPhase.Stationary:
				HandleStationary(touch);
				break;
			case TouchPhase.Ended    :
				HandleTouchEnded(touch);
				break;
			case TouchPhase.Canceled :
				HandleTouchCanceled(touch);
				break;
			}
		}
	}

	void HandleTouchPressed(Touch touch, GestureInfo gesture)
	{
		foreach (PressHandler handler in pressHandlers){
			handler(touch.fingerId, gesture);
		}
	}

	void HandleMove(Touch touch)
	{
		if(!activeGestures.ContainsKey(touch.fingerId))
			return;
		GestureInfo gesture = activeGestures[touch.fingerId];

		// Because touch.deltaPosition sometimes shows a nonzero delta even though the touch did not move - the finger is just resting on the screen. Let's sort these out.
		if(gesture.isMoveGesture || touch.deltaPosition.magnitude > tapMoveLimit || (gesture.lastTouch.position-touch.position).magnitude > tapMoveLimit) {
			gesture.isMoveGesture = true;
			gesture.lastTouch = touch;
			gesture.moveCount++;

			foreach(MoveHandler handler in moveHandlers){
				handler(touch.fingerId, gesture);
			}
		}

	}

	void HandleStationary(Touch touch)
	{
	}

	void HandleTouchEnded(Touch touch)
	{
		if(!activeGestures.ContainsKey(touch.fingerId))
			return;
		GestureInfo gesture = activeGestures[touch.fingerId];
		gesture.lastTouch = touch;
		gesture.endTime = Time.time;
		float deltaTime = (float)gesture.endTime - gesture.startTime;
		Vector2 deltaPosition = gesture.lastTouch.position-gesture.firstTouch.position;
		float deltaDistance = deltaPosition.magnitude;
		// A tap must end less than the move limit from where it started. A single tap must also
		// last under 0.2 s, a double tap under 0.25 s, and a tapCount of 3 or more never reports a
		// tap.
		if(touch.tapCount > 0 && deltaDistance < tapMoveLimit) {
			if(touch.tapCount == 1 && deltaTime < singleTapTimeLimit || (touch.tapCount == 2 && deltaTime < doubleTapTimeLimit)) {
				foreach(TapHandler handler in tapHandlers) {
					handler(touch.fingerId, touch.tapCount, gesture);
				}
			}
		}

		// If the total displacement exceeds the limit, one final move is sent even when no Moved
		// frame qualified. Release handlers always run afterwards.
		if(deltaDistance > tapMoveLimit) {
			foreach(MoveHandler handler in moveHandlers){
				handler(touch.fingerId, gesture);
			}
		}

		foreach(ReleaseHandler handler in releaseHandlers) {
			handler(touch.fingerId, gesture);
		}

		activeGestures.Remove(touch.fingerId);
	}

	void HandleTouchCanceled(Touch touch)
	{
		if(!activeGestures.ContainsKey(touch.fingerId))
			return;
		// Cancelled touches only stop being tracked. No release callback is sent.
		activeGestures.Remove(touch.fingerId);
	}

	public float GetTapMoveLimit()
	{
		return tapMoveLimit;
	}
}
