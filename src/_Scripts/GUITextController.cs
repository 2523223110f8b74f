/*
 * Sets a GUIText's material color at start. When a drop shadow is wanted and the shadow object has
 * its own GUIText, it places that shadow behind the text with the same size, text and alignment,
 * at a pixel offset and in its own color. SetText then writes to both texts, and the component
 * disables itself once Start has run.
 */
using UnityEngine;

public class GUITextController : MonoBehaviour
{
    public bool useDropShadow;
    public GameObject dropShadowGameObject;
    private GUIText dropShadowText;
    public Color dropShadowColor;
    public GUIText textComponent;
    public Color textColor;

    public int dropShadowXdiff = 2;
    public int dropShadowYdiff = -2;
    public float dropShadowZdiff = -10;

    void Start()
    {
        textComponent = gameObject.GetComponent<GUIText>();
        // converted a new material becase we don't want all texts that have the same forst textmaterial to change color
        textComponent.material.color = textColor;

        if (useDropShadow && dropShadowGameObject != null)
        {
            dropShadowText = dropShadowGameObject.GetComponent<GUIText>();
            // Without a GUIText on the shadow object the shadow is switched off and dropShadowText
            // stays null, so SetText only updates the main text.
            if (dropShadowText == null)
            {
                useDropShadow = false;
            }
            else
            {
                // The negative default Z difference moves the shadow object slightly closer than
                // the text.
                dropShadowGameObject.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, gameObject.transform.position.z + dropShadowZdiff);
                // With the default offsets, text at pixel offset (100, 50) gets its shadow at
                // (102, 48).
                dropShadowText.pixelOffset = new Vector2(GetComponent<GUIText>().pixelOffset.x + dropShadowXdiff, textComponent.pixelOffset.y + dropShadowYdiff);
                dropShadowText.fontSize = textComponent.fontSize;
                dropShadowText.text = textComponent.text;
                dropShadowText.alignment = textComponent.alignment;
                dropShadowText.material.color = dropShadowColor;
            }
        }
        //now disable the update function
        enabled = false;
    }

    public void SetText(string txt)
    {
        textComponent.text = txt;
        if (dropShadowText != null)
            dropShadowText.text = txt;
    }

}
