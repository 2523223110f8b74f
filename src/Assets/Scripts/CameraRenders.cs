using UnityEngine;

public class CameraRenders : MonoBehaviour
{
    public Texture preRenderTexture;
    public Texture postRenderTexture;

    void OnPreRender()
    {

    }

    void OnPostRender()
    {
        if (postRenderTexture != null)
        {
            // Draw a fullscreen rect on top of the final render
            GL.PushMatrix();
            GL.LoadPixelMatrix();
            // LoadPixelMatrix switches to screen pixel coordinates, so this rect covers the whole
            // screen.
            Graphics.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), postRenderTexture);
            GL.PopMatrix();
        }
    }
}
