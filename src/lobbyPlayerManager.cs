using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A player's seat in the lobby, next to its NetworkLobbyPlayer. Seat numbers are -1 while unseated; a captain
/// has crew number -1 and a crew member crew number 1. The seat, name and ship live on the server, which hands
/// them on; the commands carry the local player's seat requests to DMTeamManager there.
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

    [SyncVar]
    public int playerTeamNum = -1;
    [SyncVar]
    public int playerCaptainNum = -1;
    [SyncVar]
    public int playerCrewNum = -1;
    [SyncVar(hook = "ShowAlias")]
    public string alias;
    // Known on the server, which seats a captain with it and replays it to players who join later.
    public saveData2 playerShip;
    // This player's badge in the lobby list; a prefab until Awake puts a copy of it in the list.
    public PlayerBlock pb;

    void Awake()
    {
        pb = Instantiate(pb.gameObject).GetComponent<PlayerBlock>();
        pb.rt.SetParent(GameObject.FindGameObjectWithTag("focuser").transform, false);
        pb.rt.SetAsLastSibling();
        pb.lb = this;
    }

    // The local player names itself and hands the server the ship it brought from the hangar.
    void Start()
    {
        DontDestroyOnLoad(gameObject);
        ShowAlias(alias);
        if (isLocalPlayer)
        {
            localLobbyPlayer = gameObject;
            localLobbyPM = this;
            CmdSetAlias(PlayerPrefs.GetString("alias", "Airman"));
            if (localPlayer.localBottle != null)
            {
                SetShip(localPlayer.localBottle.shipFile);
            }
        }
        DMTeamManager.DMTM.RedrawPlayerList();
    }

    void OnDestroy()
    {
        if (pb != null)
        {
            Destroy(pb.gameObject);
        }
    }

    void ShowAlias(string name)
    {
        alias = name;
        pb.nameTag.text = name;
    }

    public void setPosition(int captainNum, int crewNum, int teamNum)
    {
        this.NetworkplayerCaptainNum = captainNum;
        this.NetworkplayerCrewNum = crewNum;
        this.NetworkplayerTeamNum = teamNum;
        pb.team = teamNum;
        pb.captain = captainNum;
    }

    // Stores the ship; the local player's also goes to the server.
    public void SetShip(saveData2 ship)
    {
        playerShip = ship;
        if (isLocalPlayer)
        {
            CmdSetShip(ship);
        }
    }

    [Command]
    void CmdSetAlias(string name)
    {
        this.Networkalias = name;
        ShowAlias(name);
    }

    [Command]
    void CmdSetShip(saveData2 ship)
    {
        playerShip = ship;
    }

    // The seat goes to this player, whichever object the client names.
    [Command]
    public void CmdSendCaptainRequest(GameObject sender, int team, int captainNum)
    {
        DMTeamManager.DMTM.registerCaptain(gameObject, team, captainNum, playerShip);
    }

    [Command]
    public void CmdSendSmartCaptainRequest(int team)
    {
        DMTeamManager.DMTM.SmartRegisterCaptain(team, gameObject, playerShip);
    }

    [Command]
    public void CmdSendLockRequest(bool locked)
    {
        DMTeamManager.DMTM.LockSlot(gameObject, locked);
    }

    // A private crew takes nobody, whatever the client believed about its lock.
    [Command]
    public void CmdSendCrewRequest(int team, int captainNum)
    {
        bool[][] locked = DMTeamManager.DMTM.isCrewLocked;
        if (team < 0 || team >= locked.Length || captainNum < 0 || captainNum >= locked[team].Length || !locked[team][captainNum])
        {
            DMTeamManager.DMTM.registerCrew(gameObject, team, captainNum);
        }
    }

    [Command]
    public void CmdSpectate()
    {
        DMTeamManager.DMTM.abandonPost(gameObject);
    }

    [Command]
    public void CmdRequestRemoveAI(int team, int captainNum)
    {
        DMTeamManager.DMTM.emptyAISlot(team, captainNum);
    }

    [Command]
    public void CmdRequestAI(int team)
    {
        DMTeamManager.DMTM.SmartRegisterAICaptain(team);
    }
}
