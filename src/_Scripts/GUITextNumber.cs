/*
 * Shows a GUIText as baseText followed by an integer, optionally wrapped in rich-text color and
 * size tags, and copies the result to a drop-shadow GUIText with the color tags removed. Assigning
 * Number redraws only when the value actually changes. AnimateNumberChange starts an iTween value
 * tween that grows the number's size over half the duration. When it finishes,
 * AnimationAtTopCompleted stores the target number and tweens back to the base size over the other
 * half. Both tweens redraw through UpdateNumberFontSize, and Start sets the base size they use.
 */
using UnityEngine;
using System.Collections;

public class GUITextNumber : MonoBehaviour
{
    public GUIText guiText; //editor only defined - textmesh of this same number text object
    public string baseText; //free text to display in front of the number
    private int numberValue;
    public Color textColor; //this one stutup in editor hopefully the same than in text component

    public string numberColorString; //the color of the number in XXXXXXXX HEXHEXHEXHEX format

    public bool useDropShadow;
    public GameObject dropShadowGameObject; //if we want to use this object for drop shadow (usually if there is a lot of glyph variations like thousand and milion numbers appearing in game
    public GUIText dropShadowText;
    public Color dropShadowColor;
    public int dropShadowXdiff = 2;
    public int dropShadowYdiff = -2;
    private float fontSize;
    private float originalFontNumberSize;

    private float animationDuration;
    private int animateToNumber;

    public bool showNumber = true;

    public int Number
    {
        set
        {
            bool updateNecessary = false;

            if (value != numberValue)
            {
                numberValue = value;
                updateNecessary = true;
            }
            if (updateNecessary)
            {
                UpdateText();
            }
        }
        get
        {
            return numberValue;
        }
    }

    public void SetText(string text)
    {
        guiText.text = text;
        UpdateShadow();
    }

    /// <summary>
    /// Starting from the base size means a new call does not build on a tween that is still
    /// halfway. The shown number only changes once the first half completes.
    /// </summary>
    public void AnimateNumberChange(int number, int fontSizeChange, float duration)
    {
        fontSize = originalFontNumberSize;
        animateToNumber = number;
        animationDuration = duration;

        //animate the font size inc and dec by using iTween
        Hashtable ht = new Hashtable();
        // iTween reaches these callbacks by name on this game object, so renaming
        // UpdateNumberFontSize or AnimationAtTopCompleted would stop the animation.
        ht.Add("onupdate", "UpdateNumberFontSize");
        ht.Add("from", fontSize);
        ht.Add("to", originalFontNumberSize + fontSizeChange);
        ht.Add("time", duration / 2);
        ht.Add("oncomplete", "AnimationAtTopCompleted");
        iTween.ValueTo(gameObject, ht);

    }

    void Start()
    {
        guiText.material.color = textColor;
        // The base is one below the component's size: a font size of 24 gives 23, and any other
        // fontSize value puts a size tag around the number.
        originalFontNumberSize = guiText.fontSize - 1;
        fontSize = originalFontNumberSize;

        UpdateShadow();
        UpdateText();

        enabled = false;
    }

    void UpdateShadow()
    {
        if (useDropShadow && dropShadowGameObject != null)
        {
            if (dropShadowText == null)
            {
                dropShadowText = dropShadowGameObject.GetComponent<GUIText>();
                if (dropShadowText == null)
                {
                    Debug.LogError("GUITextNumer::UpdateShadow - Cannot find dropshadow text component from " + name + ".");
                    useDropShadow = false;
                    return;
                }
            }
            dropShadowText.pixelOffset = new Vector2(guiText.pixelOffset.x + dropShadowXdiff, guiText.pixelOffset.y + dropShadowYdiff);
            dropShadowText.fontSize = guiText.fontSize;
            dropShadowText.text = guiText.text;
            if (numberColorString != null && numberColorString != string.Empty)
            {
                // Only the color tags are stripped, so the shadow keeps its own material color but
                // still grows and shrinks with the size tag.
                dropShadowText.text = guiText.text.Replace("<color=" + numberColorString + ">", string.Empty).Replace("</color>", string.Empty);
            }
            dropShadowText.alignment = guiText.alignment;
            dropShadowText.material.color = dropShadowColor;
        }
    }

    public void UpdateNumberFontSize(float value)
    {
        fontSize = value;
        UpdateText();
    }

    public void AnimationAtTopCompleted()
    {
        // This writes the field and not Number, so nothing redraws here. The new value appears on
        // the first UpdateNumberFontSize call of the return tween.
        numberValue = animateToNumber;

        //animate the font size back from big to normal using iTween
        Hashtable ht = new Hashtable();
        ht.Add("onupdate", "UpdateNumberFontSize");
        ht.Add("from", fontSize);
        ht.Add("to", originalFontNumberSize);
        ht.Add("time", (animationDuration / 2));
        iTween.ValueTo(gameObject, ht);


    }

    public void UpdateText()
    {
        bool fontSizeChanged = false;
        // This is an exact float comparison. The tag disappears only when fontSize was copied from
        // the base or the return tween ends on exactly that value.
        if (fontSize != originalFontNumberSize)
        {
            fontSizeChanged = true;
        }
        
        bool numberColorSet = false;
        if (numberColorString != null && numberColorString != string.Empty)
        {
            numberColorSet = true;
        }

        string newText = baseText;

        if (showNumber)
        {
            if (numberColorSet)
            {
                newText = newText + "<color=" + numberColorString + ">";
            }
            if (fontSizeChanged)
            {
                // The invariant culture keeps a dot as the decimal separator, so 27.5 is written
                // as <size=27.5> in every locale.
                newText = newText + "<size=" + fontSize.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + ">";
            }
            newText += numberValue;
            if (fontSizeChanged)
            {
                newText += "</size>";
            }
            if (numberColorSet)
            {
                newText += "</color>";
            }
        }

        guiText.text = newText;
        UpdateShadow();
    }

}
