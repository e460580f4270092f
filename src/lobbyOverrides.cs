using UnityEngine.Networking;

/// <summary>
/// The lobby's network manager.
/// </summary>
public class lobbyOverrides : NetworkLobbyManager
{
    // Server side, once each time a lobby player switches to ready.
    public void CheckIfReady(NetworkLobbyPlayer player)
    {
    }
}
