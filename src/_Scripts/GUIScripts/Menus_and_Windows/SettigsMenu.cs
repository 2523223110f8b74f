/*
 * Draws a fixed 400 by 400 immediate-mode GUI box centred on screen, with a label and a Continue
 * button, on every OnGUI call. Positions inside the group are offsets from the box's corner.
 */
using UnityEngine;

public class SettigsMenu : MonoBehaviour {

    void OnGUI()
    {

        GUI.BeginGroup(new Rect(Screen.width / 2 - 200, Screen.height / 2 - 200, 400, 400));

        GUI.Box(new Rect(0, 0, 400, 400), "Battle Stats");

        float height = 40;
        float heightIncrease = 15;
        string textMessage = "Foo!";
        GUI.Label(new Rect(10, height, 400, 50), textMessage);
        height = height + 2 * heightIncrease;

        // We'll make a button in the center of the box
        if (GUI.Button(new Rect(50, 300, 300, 50), "Continue"))
        {
        }
        GUI.EndGroup();

    }

}
