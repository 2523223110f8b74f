/*
 * Loads an image from Resources and shows it on a GUITexture, then scales the GUITexture's
 * transform so the image keeps its own width:height ratio on the current screen. When
 * binaryTexture is set, the resource is a TextAsset of encoded image bytes that is decoded into a
 * new texture; otherwise it is loaded directly as a Texture2D. Start does the loading, then calls
 * ChangeTargetScale once.
 */
using UnityEngine;

public class AspectRatioForcer : MonoBehaviour {

	public GUITexture targetGuiTexture;

	public int textureWidth;
	public int textureHeight;

	public string textureResourceName;

	public bool binaryTexture;

	// Use this for initialization
	void Start () {
		if( targetGuiTexture == null ){
			Debug.LogError("guitexture not set.");
			return;
		} 

		if( textureResourceName == null ){
			Debug.LogError("Texture resource-name not set.");
		}

		
		Texture2D tex = null;

		if( binaryTexture ){
			TextAsset binary = Resources.Load(textureResourceName) as TextAsset;
			if( binary != null ){
				// LoadImage decodes the bytes into this texture and resizes it to the image's own
				// size.
				tex = new Texture2D(textureWidth, textureHeight, GameManager.GetResourceTextureFormat(), false);
				tex.LoadImage(binary.bytes);
			}
			
			if( tex != null ){
				tex.name = "Illustration-"+textureResourceName;
			} 
			
			if( binary != null ) {
				// The byte asset is unloaded once decoding is done; only the texture is kept.
				Resources.UnloadAsset(binary);
			}
		} else {
			tex = Resources.Load(textureResourceName) as Texture2D;
			
			if( tex != null ){
				tex.name = textureResourceName;
			} 
		}
		
		
		if( tex == null ){
			Debug.LogError("resource not found: "+textureResourceName);
		} else {	
		}

		// Assigned even when null, so a failed load leaves the GUITexture empty.
		targetGuiTexture.texture = tex;
		
		ChangeTargetScale();
	}

	private void ChangeTargetScale(){
		// Both zero checks keep the ratio divisions below from dividing by zero.
		if( textureWidth == 0 ){
			Debug.LogError("textureWidth not set.");
			return;
		}
		
		if( textureHeight == 0 ){
			Debug.LogError("textureHeight not set.");
			return;
		}

		int actualHeight = Screen.height;
		int	actualWidth = Screen.width;

		float textureAspectRatio = ((float)textureWidth)/textureHeight;

		float screenAspectRatio = ((float)actualWidth)/actualHeight;
		
		float scaleWidth = 1;
		float scaleHeight = 1;
		
		// compare screen-ratio with texture-ratio.
		if( screenAspectRatio < textureAspectRatio ){		
			// Only one axis shrinks. For example, a 1920x1080 texture (1.778) on a 4:3 screen
			// (1.333) gives scaleHeight 0.75 and scaleWidth 1, so bars appear above and below.
			scaleHeight = screenAspectRatio / textureAspectRatio;
		} else {
			scaleWidth = textureAspectRatio / screenAspectRatio;
		}

		//change height only if necessary	
		float tolerance = 0.01f;
		// Within 1% of 1 on both axes, the existing localScale is left untouched.
		if( scaleWidth > 1+tolerance || scaleWidth < 1-tolerance || scaleHeight > 1+tolerance || scaleHeight < 1-tolerance ){
			targetGuiTexture.transform.localScale = new Vector3 (scaleWidth, scaleHeight ,1);
		} else {
		}
	}

	//prevent memory leakage
	void OnDestroy() {

		//if is an instance
		if(targetGuiTexture && targetGuiTexture.texture){	
			targetGuiTexture.texture = null;
		}
	}
}
