using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A player's seat in the lobby, next to its NetworkLobbyPlayer. Seat numbers are -1 while unseated; a captain
/// has crew number -1 and a crew member crew number 1.
/// </summary>
public class lobbyPlayerManager : NetworkBehaviour
{
    // crew is 1, as PlayerBlock.md records it.
    public enum pbMode
    {
        captain = 0,
        crew = 1
    }

    public static GameObject localLobbyPlayer;
    public static lobbyPlayerManager localLobbyPM;

    public int playerTeamNum = -1;
    public int playerCaptainNum = -1;
    public int playerCrewNum = -1;
    public string alias;
    public saveData2 playerShip;
    // This player's badge in the lobby list.
    public PlayerBlock pb;

    public void setPosition(int captainNum, int crewNum, int teamNum)
    {
        playerCaptainNum = captainNum;
        playerCrewNum = crewNum;
        playerTeamNum = teamNum;
    }

    public void SetShip(saveData2 ship)
    {
    }

    [Command]
    public void CmdSendCaptainRequest(GameObject sender, int team, int captainNum)
    {
    }

    [Command]
    public void CmdSendSmartCaptainRequest(int team)
    {
    }

    [Command]
    public void CmdSendLockRequest(bool locked)
    {
    }

    [Command]
    public void CmdSendCrewRequest(int team, int captainNum)
    {
    }

    [Command]
    public void CmdSpectate()
    {
    }

    [Command]
    public void CmdRequestRemoveAI(int team, int captainNum)
    {
    }

    [Command]
    public void CmdRequestAI(int team)
    {
    }
}
