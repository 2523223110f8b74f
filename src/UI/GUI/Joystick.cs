using UnityEngine;

// On-screen thumb stick drawn with a GUITexture. The finger that touches it drags the stick; position is the stick's
// offset from the centre, at most 1 long, and it springs back when the finger lifts.
[RequireComponent(typeof(GUITexture))]
public class Joystick : MonoBehaviour
{
	public Vector2 deadZone = Vector2.zero;
	[HideInInspector]
	public Vector2 position;
	[HideInInspector]
	public Rect defaultRect;

	private Vector2 guiTouchOffset;
	private Vector2 guiCenter;
	private int lastFingerId = -1;

	// Takes the texture's current pixel inset as the resting place of the stick.
	public void UpdatePosition()
	{
		defaultRect = GetComponent<GUITexture>().pixelInset;
		guiTouchOffset = new Vector2(defaultRect.width * 0.5f, defaultRect.height * 0.5f);
		guiCenter = new Vector2(defaultRect.x + guiTouchOffset.x, defaultRect.y + guiTouchOffset.y);
	}

	void Update()
	{
		bool touched = false;

		foreach (Touch touch in Input.touches)
		{
			if (lastFingerId == -1 && defaultRect.Contains(touch.position))
			{
				lastFingerId = touch.fingerId;
			}

			if (touch.fingerId == lastFingerId && touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
			{
				touched = true;
				position = new Vector2((touch.position.x - guiCenter.x) / guiTouchOffset.x, (touch.position.y - guiCenter.y) / guiTouchOffset.y);
			}
		}

		if (!touched)
		{
			lastFingerId = -1;
			position = Vector2.zero;
		}

		if (position.sqrMagnitude > 1)
		{
			position = position.normalized;
		}

		if (Mathf.Abs(position.x) < deadZone.x)
		{
			position.x = 0;
		}

		if (Mathf.Abs(position.y) < deadZone.y)
		{
			position.y = 0;
		}

		GetComponent<GUITexture>().pixelInset = new Rect(guiCenter.x + position.x * guiTouchOffset.x - guiTouchOffset.x, guiCenter.y + position.y * guiTouchOffset.y - guiTouchOffset.y, defaultRect.width, defaultRect.height);
	}
}
