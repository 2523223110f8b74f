/*
 * Tracks a menu item's pressed and highlighted state and, when it has a GUIText, shrinks the font
 * by fontPressChange on press and grows it back on unpress. Pressing and then releasing restores
 * the size and, through ReleaseComplete, raises SelectedEvent with this controller.
 */
using UnityEngine;

public class GUIMenuItemController : MonoBehaviour
{
    public delegate void EventHandler(GUIMenuItemController menuItemController);

    bool isPressed;
    bool isHighlighted;
    int fontPressChange = 2;

    public event EventHandler SelectedEvent;

    void Start()
    {
    }

    public void SetHighlighted()
    {
        isHighlighted = true;
    }

    public bool IsHighlighted()
    {
        return isHighlighted;
    }

    public void SetUnPressed(string oncompletefunction = null)
    {
        isPressed = false;
        isHighlighted = false;

        // Invoke finds the method by name on this component, so the string must match a method
        // here, as ReleaseComplete does.
        if (oncompletefunction != null)
            Invoke(oncompletefunction, 0);

        // The size only returns to normal when presses and unpresses are paired: a font of 20 goes
        // to 18 on SetPressed and back to 20 on SetUnPressed.
        if (GetComponent<GUIText>())
        {
            GetComponent<GUIText>().fontSize = GetComponent<GUIText>().fontSize + fontPressChange;
        }
    }

    public void SetPressed()
    {
        if (GetComponent<GUIText>())
        {
            GetComponent<GUIText>().fontSize = GetComponent<GUIText>().fontSize - fontPressChange;
        }

        isPressed = true;
    }

    public void SetReleased()
    {
        SetUnPressed("ReleaseComplete");
    }

    void ReleaseComplete()
    {
        if (SelectedEvent != null)
            SelectedEvent(this);

    }

    public bool IsPressed()
    {
        return isPressed;
    }



}
