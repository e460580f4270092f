using UnityEngine.Networking;

/// <summary>
/// The lobby's network manager.
/// </summary>
public class lobbyOverrides : NetworkLobbyManager
{
    // Server side, once each time a lobby player switches to ready: when every lobby player is ready the match
    // starts, as it would when the lobby clock runs out (matchBegun stops the clock from launching it again).
    public void CheckIfReady(NetworkLobbyPlayer player)
    {
        foreach (NetworkLobbyPlayer p in lobbySlots)
        {
            if (p != null && !p.readyToBegin)
            {
                return;
            }
        }
        DMTeamManager.DMTM.matchBegun = true;
        DMManager.mainMenu.launchDM();
    }
}
