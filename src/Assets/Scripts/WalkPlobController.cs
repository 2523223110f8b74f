/*
 * Fades a marker in and out at the input controller's gesture target position. With no live
 * target, no gesture UI control or no position, alpha drops by 2 per second. Otherwise it rises,
 * and the marker snaps to the target if it was fully faded or eases toward it if not.
 */
using UnityEngine;

public class WalkPlobController : MonoBehaviour {

	public Renderer plobRenderer;
	float alpha = 0.0f;
	Color tintColor;
	Camera mainCamera;
	float pointerPlaneDistanceFromCamera = 9.7f;

	void OnEnable()
	{
		mainCamera = Camera.main;
	}

	public void Init()
	{
		alpha = 0.0f;
		tintColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	}

	void Update()
	{
		if(Dir.ic.Target == null || Dir.ic.Target.IsDead() || Dir.ic.Target.IsFainted() || Dir.ic.InputControlType != FenvizoInputController.ControlType.GestureUI || !Dir.ic.GestureUITargetPos.HasValue) {
			alpha = Mathf.Clamp01(alpha - 2.0f*Time.deltaTime);
		} else{
			if(alpha == 0.0f) {
				transform.position = (Vector3)Dir.ic.GestureUITargetPos;
			} else {
				transform.position = Vector3.Lerp(transform.position, (Vector3)Dir.ic.GestureUITargetPos, Time.deltaTime*7.0f);
			}
			alpha = Mathf.Clamp01(alpha + 2.0f*Time.deltaTime);
		}


		// Full alpha of 1 gives a tint alpha of about 0.26.
		tintColor.a = alpha/3.8f;
		plobRenderer.material.SetColor("_TintColor", tintColor);

		Vector2 plobScreenpos = mainCamera.WorldToScreenPoint(transform.position);
		Ray plobRay = mainCamera.ScreenPointToRay(plobScreenpos);
		// The renderer sits where the camera ray through the marker is 9.7 units from the camera,
		// which keeps the marker's screen position.
		Vector3 pointerPlanePos = plobRay.GetPoint(pointerPlaneDistanceFromCamera);

		plobRenderer.gameObject.transform.position = pointerPlanePos;
	}

}
