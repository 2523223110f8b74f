/*
 * Each frame, places a pointer plane on the camera ray through this object's screen position, a
 * set distance out. Three setters swap the plane's shared material to show aiming, shooting or a
 * locked target.
 */
using UnityEngine;

public class AimPointer : MonoBehaviour
{
	public GameObject aimPointerPlane;
	public Material aimSelectMaterial;
	public Material aimShootingMaterial;
	public Material aimTargetedMaterial;

	public float pointerPlaneDistanceFromCamera = 9.7f;
	private Camera mainCamera;

	private void OnEnable()
	{
		mainCamera = Camera.main;
	}

	public void SetShooting()
	{
		aimPointerPlane.GetComponent<Renderer>().sharedMaterial = aimShootingMaterial;
	}

	public void SetAiming()
	{
		aimPointerPlane.GetComponent<Renderer>().sharedMaterial = aimSelectMaterial;
	}

	public void SetTargetLocked()
	{
		aimPointerPlane.GetComponent<Renderer>().sharedMaterial = aimTargetedMaterial;
	}

	private void Update()
	{
		// Casting to Vector2 drops the depth, so the ray starts on the camera's near plane.
		// GetPoint then puts the plane pointerPlaneDistanceFromCamera units along it.
		var objectPositionOnScreen = (Vector2)mainCamera.WorldToScreenPoint(transform.position);
		var ray = mainCamera.ScreenPointToRay(objectPositionOnScreen);
		var pointerPlanePosition = ray.GetPoint(pointerPlaneDistanceFromCamera);
		aimPointerPlane.transform.position = pointerPlanePosition;
	}
}
