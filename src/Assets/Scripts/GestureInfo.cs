using UnityEngine;

public class GestureInfo {
	public bool isMoveGesture = false;
	public int moveCount = 0;

	public float startTime = 0.0f;
	public float? endTime = null;

	/// <summary>
	/// The touch from the moment that the touch began.
	/// </summary>
	public Touch firstTouch;
	public Touch lastTouch;


	/// <summary>
	/// Net displacement only: a touch from (100,50) ending at (130,20) gives (30,-30), whatever
	/// path it took.
	/// </summary>
	public Vector2 GetTotalDeltaPosition() {
		return lastTouch.position - firstTouch.position;
	}

	/// <summary>
	/// The time from the start of the gesture until its end, or until now if it has not ended.
	/// </summary>
	/// <returns>The total delta time.</returns>
	public float GetTotalDeltaTime() {
		if(this.endTime != null) {
			return (float)this.endTime - startTime;
		} else {
			return Time.time - startTime;
		}
	}
}
