/// <summary>
/// Whether a menu has focus; the camera ignores mouse pitch while it has.
/// </summary>
public static class focus
{
    public static bool menuTog;
}
