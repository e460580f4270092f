/// <summary>
/// Survives the lobby's reload after a match: set when the host reloads it, so the new lobby re-registers the
/// public server.
/// </summary>
public static class hostReset
{
    public static bool reHost;
}
