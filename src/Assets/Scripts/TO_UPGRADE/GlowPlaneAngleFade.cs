using UnityEngine;

// Fades the glow plane under a soldier by how squarely the camera looks at it.
public class GlowPlaneAngleFade : MonoBehaviour
{
	public Color glowColor = new Color(0.5f, 0.5f, 0.5f, 1f);

	private Transform cameraTransform;

	void Start()
	{
		UpdateCameraTransform();
	}

	// The main camera is another object after a level load.
	public void UpdateCameraTransform()
	{
		if (Camera.main)
		{
			cameraTransform = Camera.main.transform;
		}
	}

	void Update()
	{
		if (!cameraTransform)
		{
			return;
		}

		float fade = 1.5f * Mathf.Clamp01(Vector3.Dot(cameraTransform.forward, -transform.up) - 0.25f);
		GetComponent<Renderer>().material.color = new Color(glowColor.r, glowColor.g, glowColor.b, glowColor.a * fade);
	}
}
