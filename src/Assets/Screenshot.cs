/*
 * Survives scene loads and saves a numbered, screenshotScale-enlarged PNG to the persistent data
 * folder on each E press.
 */
using UnityEngine;

public class Screenshot : MonoBehaviour {
	
	int screenshotIndex = 1;
	public int screenshotScale = 2;

	void Start() {
		DontDestroyOnLoad(transform.gameObject);		
	}

	void Update() {
		if (Input.GetKeyDown (KeyCode.E)) {
			Application.CaptureScreenshot(Application.persistentDataPath + "/screenshot-" + screenshotIndex + ".png", screenshotScale);
			screenshotIndex++;
		}	
	}
}
