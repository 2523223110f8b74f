using UnityEngine;

// Orients the attached object so that it is always facing the camera.
public class GlowPlaneOrient : MonoBehaviour 
{
	public Camera m_Camera;

	void Start ()
	{
		if (!m_Camera) {
			// Falls back to the main camera when none is assigned in the inspector.
			m_Camera = Camera.main;
		}

	}
	
	/// <summary>
	/// Needs a camera every frame. Turning the camera's forward around makes this object's forward
	/// point back at the camera.
	/// </summary>
	void Update () {
		// Face the camera
		transform.rotation = Quaternion.LookRotation (- m_Camera.transform.forward, m_Camera.transform.up);
	
		float distanceFactor = (m_Camera.transform.position - transform.position).sqrMagnitude;
		
		transform.GetChild(0).GetComponent<Renderer>().material.color = new Color(0, 0, 0, distanceFactor * 0);
	}
}
