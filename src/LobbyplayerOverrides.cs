/*
 * Lobby player that redraws the team list on ready changes and, on the server, hands itself to the
 * lobby manager each time it turns ready.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;



public class LobbyplayerOverrides : NetworkLobbyPlayer
{

    /// <summary>
    /// Last seen readyToBegin, so the manager is notified once per change rather than every frame.
    /// </summary>
    private bool ready=false;




    public override void OnClientReady(bool readyState)
    {
        base.OnClientReady(readyState);
        DMTeamManager.DMTM.RedrawPlayerList();
    }


    public void Update()
    {
        if (isServer && readyToBegin != ready)
        {
            ready = readyToBegin;
            if (ready)
            {
                // The active NetworkManager must be a lobbyOverrides, or this cast throws.
                lobbyOverrides ourmanager = (lobbyOverrides)NetworkManager.singleton;
                ourmanager.CheckIfReady(GetComponent<NetworkLobbyPlayer>());
            }
        }
    }

}
