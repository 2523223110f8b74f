/*
 * Offers a game update. Opening it tells Dir.gm the obsolete client was notified, and Cancel
 * returns to the start menu.
 */
using UnityEngine;

public class UpdateGameMenuController : MenuController
{
    public override void ActivateWindow()
    {
        base.ActivateWindow();
        Dir.gm.OnObsoleteClientNotified();
    }

    public void StartUpdate()
    {
        Dir.gm.OpenUpdate();
    }

    public void Cancel()
    {
        Dir.mm.ShowStartMenu();
    }
}
