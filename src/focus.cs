/// <summary>
/// Whether a menu has focus; the camera ignores mouse pitch while it has.
/// </summary>
public static class focus
{
    // The main menu panel has focus while it is shown (Tab in play).
    public static bool menuTog
    {
        get { return menus.mainMenu != null && menus.mainMenu.activeInHierarchy; }
    }
}
