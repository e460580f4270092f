using UnityEngine;

/// <summary>
/// The clickable list of public servers.
/// </summary>
public class ServerBrowserUI : MonoBehaviour
{
    // Called once the whole server list has arrived.
    public void RedrawButtons()
    {
    }
}
