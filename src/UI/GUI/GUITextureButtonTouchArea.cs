/*
 * Holds a reference to the GUITextureButton this object is linked to.
 */
using UnityEngine;

public class GUITextureButtonTouchArea : MonoBehaviour 
{
	public  GUITextureButton	targetButton;
}
