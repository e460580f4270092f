/*
 * Runs a two-team deathmatch lobby on Unity's legacy networking (UNet). It tracks which player or
 * AI captains each ship seat, the crew behind each captain, each seat's crew privacy and ship
 * save, and a running mass total per team. UI actions either send Cmd requests through the local
 * lobbyPlayerManager or, on the server, act directly. The server then mirrors each seat change to
 * remote clients with ClientRpcs that return early on a host. A joining client asks for the lobby
 * with message 103 and rebuilds it from the messages that come back. When the lobby timer runs out
 * or every player readies, the server assigns in-game teams, spawns each seat's ship one at a
 * time, moves captains and crews aboard, and releases everyone once no "newNode" objects remain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = System.Random;

public class DMTeamManager : NetworkBehaviour
{
    /// <summary>
    /// Singleton set in Awake; the static network handlers below reach the lobby only through it.
    /// </summary>
    public static DMTeamManager DMTM;
    /// <summary>
    /// Used to rebuild the captain's ship preview when the local player's seat changes.
    /// </summary>
    public BackgroundManager brManager;
    public static bool serverOnlyGame;

    /// <summary>
    /// Per-seat UI containers. InitDMTM shows the first shipsPerTeam of them and hides the rest,
    /// indexing t2containers with the same counter, so it needs at least as many entries as
    /// t1containers.
    /// </summary>
    public GameObject[] t1containers;
    public GameObject[] t2containers;

    /// <summary>
    /// Sized shipsPerTeam; a null entry is an empty seat. A filled entry is either a player's lobby
    /// object or an AI object tagged "ai".
    /// </summary>
    public GameObject[] t1Captains;
    public GameObject[] t2Captains;

    /// <summary>
    /// One crew set per captain seat, created fresh by InitDMTM and wipeSlots.
    /// </summary>
    public HashSet<GameObject>[] t1Crews;
    public HashSet<GameObject>[] t2Crews;

    /// <summary>
    /// teamCaptains[0] and teamCaptains[1] are the same arrays as t1Captains and t2Captains, so a
    /// write through either name is seen through both. Likewise, replacing t1Crews[i] in wipeSlots
    /// also replaces teamCrews[0][i].
    /// </summary>
    public GameObject[][] teamCaptains;
    public HashSet<GameObject>[][] teamCrews;
    /// <summary>
    /// Always four entries per team, whatever shipsPerTeam is. An entry is set by LockSlot and
    /// RpcLockSlot and cleared when the captain leaves.
    /// </summary>
    public bool[][] isCrewLocked;

    /// <summary>
    /// Starts at 0, so Awake builds empty seat arrays unless a value is serialized. SetShipsPerTeam
    /// later clamps it to 0..4 and rebuilds everything.
    /// </summary>
    public int shipsPerTeam = 0;
    /// <summary>
    /// Request throttle. Client actions need it below zero and then reset it to 1, and Update
    /// counts it down, so a client sends at most about one seat request per second.
    /// </summary>
    public float JoinTimer = 1f;

    /// <summary>
    /// Flat array of 2 * shipsPerTeam saves, indexed captain + team * shipsPerTeam. For example,
    /// team 1 seat 2 with three ships per team is index 5.
    /// </summary>
    public saveData2[] captainShips;

    public ServerInfo serverInfo;

    /// <summary>
    /// Running part-mass total per team. RegisterShip and abandonPost add and subtract the masses
    /// part by part rather than recomputing the total.
    /// </summary>
    public float[] tMass = new float[] { 0f, 0f};

    public GameObject AIOptions;
    public GameObject kickPlayerOptions;
    public GameObject invitePlayerOptions;

    public Toggle lockToggle;

    public int strictness;

    /// <summary>
    /// Parallel to readyLobbyPlayerList: entry j of both lists belongs to the same player, because
    /// readyPlayer appends to both together and StaggerStart reads them by the same index.
    /// </summary>
    public List<GameObject> readyGamePlayerList = new List<GameObject>();
    public List<GameObject> readyLobbyPlayerList = new List<GameObject>();

    /// <summary>
    /// Once set, the lobby countdown in Update stops; StaggerStart and RpcReleaseAllPlayers set it.
    /// </summary>
    public bool matchBegun;

    public Text timerDisplay;
    /// <summary>
    /// Seconds since the network became active. At 300 the server launches or cancels the match,
    /// and readyUp is refused until it passes 60.
    /// </summary>
    public float lobbyTimer;

    [SerializeField]
    RectTransform massBalance;
    [SerializeField]
    Text  t1MassText;
    [SerializeField]
    Text t2MassText;

    public GameObject AIPlayer;
    /// <summary>
    /// Coalesces redraw requests so the player list is rebuilt at most once per frame, in
    /// LateUpdate.
    /// </summary>
    private bool doRedraw;

    /// <summary>
    /// Indexed team * 4 + seat, so it needs eight entries.
    /// </summary>
    [SerializeField]
    Color[] teamCaptainColor;

    [SerializeField]
    Color gold;

    /// <summary>
    /// Checked against the count of all scene objects tagged "ai", across both teams.
    /// </summary>
    public int MaxAI = 4;
    /// <summary>
    /// Must match a joining client's version string exactly, or DispenseLobbyState rejects the
    /// client.
    /// </summary>
    public string version;

    /// <summary>
    /// Number of readyPlayer calls; it equals the length of both ready lists and bounds
    /// StaggerStart's loop.
    /// </summary>
    int readiedPlayers;

    /// <summary>
    /// Shared guard between readyPlayer and StartAnyway, so startDMGame runs only for whichever
    /// reaches it first.
    /// </summary>
    public bool skipAnyway;

    public Color readyColor;
    public Color unreadyColor;

    /// <summary>
    /// releaseAllPlayers clears this before each ship spawn and polls until it becomes non-null,
    /// then takes it as the spawned ship.
    /// </summary>
    public GameObject workingShip;

    void Awake()
    {
        // Set before InitDMTM and before any static handler can run, since those handlers reach
        // this instance only through DMTM.
        DMTM = this;
        InitDMTM();

        // Removes AI objects left in the scene, so the seats and the MaxAI count start from none.
        foreach (GameObject AI in GameObject.FindGameObjectsWithTag("ai"))
        {
            Destroy(AI);
        }
    }

    void Update()
    {
        if (!matchBegun)
        {
            if (NetworkManager.singleton.isNetworkActive)
            {
                lobbyTimer += Time.deltaTime;
                // Shows the time left out of 300 seconds. With lobbyTimer 125.4 the remainder
                // truncates to 174, and 174 / 60 = 2 with 174 % 60 = 54 gives "2:54".
                timerDisplay.text = ((int)(300 - lobbyTimer) / 60).ToString("D") + ":" + ((int)(300-lobbyTimer) % 60).ToString("D2");
                // Only the server decides the outcome when the countdown ends; clients just
                // display the timer.
                if (lobbyTimer > 300 && isServer)
                {
                    int t1 = 0;
                    int t2 = 0;
                    // Counts human captains per team: seated on a team with no crew number. Crew
                    // members and unseated players are not counted.
                    foreach (NetworkLobbyPlayer p in ((NetworkLobbyManager)NetworkManager.singleton).lobbySlots)
                    {
                        if (p != null)
                        {
                            if (p.GetComponent<lobbyPlayerManager>().playerTeamNum > -1 && p.GetComponent<lobbyPlayerManager>().playerCrewNum < 0)
                            {
                                if (p.GetComponent<lobbyPlayerManager>().playerTeamNum == 0)
                                {
                                    t1++;
                                } else
                                {
                                    t2++;
                                }
                                
                            }
                        }                       
                    }
                    // Both teams need at least one human captain to launch. Otherwise
                    // endDeathmatch(-2) sends everyone back to the hangar and refreshes the lobby.
                    if (t2 > 0 && t1 > 0)
                    {
                        matchBegun = true;
                        DMManager.mainMenu.launchDM();
                    } else
                    {
                        endDeathmatch(-2);
                    }
                }
            }
        }
        // The countdown stops just below zero, which is the state the request methods accept.
        if (JoinTimer >= 0)
            JoinTimer -= Time.deltaTime;
    }

    /// <summary>
    /// Builds every seat structure from shipsPerTeam, discarding any captains, crews, ships and
    /// locks already held. It runs in Awake and on every SetShipsPerTeam, including when a joining
    /// client applies the lobby size.
    /// </summary>
    void InitDMTM()
    {
        t1Captains = new GameObject[shipsPerTeam];
        t2Captains = new GameObject[shipsPerTeam];
        t1Crews = new HashSet<GameObject>[t1Captains.Length];
        t2Crews = new HashSet<GameObject>[t2Captains.Length];

        for (int i = 0; i < t1Crews.Length; i++)
        {
            t1Crews[i] = new HashSet<GameObject>();
        }

        for (int i = 0; i < t2Crews.Length; i++)
        {
            t2Crews[i] = new HashSet<GameObject>();
        }
        teamCaptains = new GameObject[][]
        {
            t1Captains,
            t2Captains
        };
        teamCrews = new HashSet<GameObject>[][]
        {
            t1Crews,
            t2Crews
        };
        for (int i = 0; i < t1containers.Length; i++)
        {
            if (i >= shipsPerTeam)
            {
                t1containers[i].SetActive(false);
                t2containers[i].SetActive(false);
            }
            else
            {
                t1containers[i].SetActive(true);
                t2containers[i].SetActive(true);
            }
        }

        // Same length as 2 * shipsPerTeam, since teamCaptains[0] was just sized from it.
        captainShips = new saveData2[teamCaptains[0].Length * 2];

        isCrewLocked = new bool[2][];
        isCrewLocked[0] = new bool[4];
        isCrewLocked[1] = new bool[4];
    }

    /// <summary>
    /// The object survives scene loads, so the lobby state persists into the match. serverInfo is
    /// replaced only if the settings file exists; otherwise it keeps its serialized value.
    /// </summary>
    void Start()
    {
        DontDestroyOnLoad(gameObject);
        string servFile = Application.persistentDataPath + "/ServerSettings.txt";
        if (System.IO.File.Exists(servFile))
        {
            string servSettings = System.IO.File.ReadAllText(Application.persistentDataPath + "/ServerSettings.txt");
            serverInfo = JsonUtility.FromJson<ServerInfo>(servSettings);
        }
    }

    /// <summary>
    /// Writes serverInfo back only when the settings file already exists, so this never creates it.
    /// Create followed by Close truncates the file before the pretty-printed JSON is written.
    /// </summary>
    public void UpdateServerInfo()
    {
        string servFile = Application.persistentDataPath + "/ServerSettings.txt";
        if (System.IO.File.Exists(servFile))
        {
            string jsonSave = JsonUtility.ToJson(serverInfo, true);
            System.IO.File.Create(Application.persistentDataPath + "/ServerSettings.txt").Close();
            System.IO.File.WriteAllText(Application.persistentDataPath + "/ServerSettings.txt", jsonSave);
        }
    }

    public void SetShipsPerTeam(string ct)
    {
        // int.Parse throws on non-numeric text. A value of "7" becomes 4 and "-1" becomes 0. The
        // value is stored in PlayerPrefs, and the InitDMTM call clears every seat.
        shipsPerTeam = Mathf.Clamp(int.Parse(ct), 0, 4);
        DMManager.mainMenu.shipsPerTeamSlider.text = shipsPerTeam.ToString();
        PlayerPrefs.SetInt("shipsPerTeam", shipsPerTeam);
        InitDMTM();
    }

    void OnEnable()
    {
        // Only when a client exists does it ask the server for the lobby, sending message 103 with
        // its version; OnRequestLobbyState answers on the server.
        if (NetworkManager.singleton != null)
        {
            if (NetworkManager.singleton.client != null)
            {
                requestLobbyState requestLobStateMsg = new requestLobbyState();
                requestLobStateMsg.version = version;
                NetworkManager.singleton.client.Send(103, requestLobStateMsg);
            }
        }
    }

    public class requestLobbyState : MessageBase
    {
        public string version;
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(version);
        }

        public override void Deserialize(NetworkReader reader)
        {
            version = reader.ReadString();
        }
    }

    /// <summary>
    /// One seat entry. It carries either a player object with its team, captain, crew, lock state
    /// and ship, or, with isAI set, an AI's team, captain and aiShip index.
    /// </summary>
    public class returnLobbyState : MessageBase
    {
        public GameObject player;
        public int teamNum;
        public int captainNum;
        public int crewNum;
        public bool crewLocked;
        public saveData2 ship = new saveData2();
        public bool isAI;
        public int aiShip;
    }

    /// <summary>
    /// SPT is ships per team. CPT is serialized too, but the sender here leaves it at 0 and the
    /// receiver reads only SPT.
    /// </summary>
    public class LobbySize : MessageBase
    {
        public int SPT;
        public int CPT;
        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint)SPT);
            writer.WritePackedUInt32((uint)CPT);
        }

        public override void Deserialize(NetworkReader reader)
        {
            SPT = (int)reader.ReadPackedUInt32();
            CPT = (int)reader.ReadPackedUInt32();
        }
    }

    /// <summary>
    /// Resets only crews and seat labels. The captain arrays, captainShips, tMass and the locks
    /// keep their contents. Label index 4 * i + j assumes four UI slots per team.
    /// </summary>
    public void wipeSlots()
    {
        for (int i = 0; i < t1Crews.Length; i++)
        {
            t1Crews[i] = new HashSet<GameObject>();
        }

        for (int i = 0; i < t2Crews.Length; i++)
        {
            t2Crews[i] = new HashSet<GameObject>();
        }
        for (int i = 0; i < 2; i++)
        {
            for (int j = 0; j < teamCaptains[0].Length; j++)
            {
                DMManager.mainMenu.GetComponent<DMManager>().captainSlots[4 * i + j].transform.GetChild(2).gameObject.GetComponent<Text>().text = "No Captain";
                configureCrewSlot(null, i, j);
            }
        }
    }

    /// <summary>
    /// Only the server broadcasts the change; remote clients run the same method from the Rpc
    /// with isServer false. The seat must already hold an AI captain.
    /// </summary>
    public void ChangeAIShip(int team, int captain, int ship)
    {
        if (!IsValidSlot(team, captain) || teamCaptains[team][captain] == null)
        {
            return;
        }
        // Only AI seats take a ship index; a human captain's seat is left as it is.
        if (teamCaptains[ team][captain].tag == "ai")
        {
            if (isServer)
            {
                RpcChangeAIShip(team, captain, ship);
            }
            // The new index must be stored before GetShipSave is read on the next line.
            // RegisterShip then removes the old ship's mass from tMass and adds the new one's.
            teamCaptains[team][captain].GetComponent<AILobbyPlayer>().ship = ship;
            RegisterShip(captain + team * shipsPerTeam, teamCaptains[team][captain].GetComponent<AILobbyPlayer>().GetShipSave(), team);
        }
    }

    [ClientRpc]
    public void RpcChangeAIShip(int team, int captain, int ship)
    {
        // A host has already changed it on the server; running it here would send the Rpc again.
        if (isServer)
        {
            return;
        }
        ChangeAIShip(team, captain, ship);
    }

    /// <summary>
    /// Seats sender as a captain on the team, in the first empty seat or else in an AI's seat. It
    /// returns false for a missing ship or bad team, more than 1000 parts, unknown part ids, a
    /// total mass not in (0, 30000], or no empty or AI seat.
    /// </summary>
    public bool SmartRegisterCaptain(int team, GameObject sender, saveData2 ship = null)   
    {
        //is it a legit ship
        if (ship != null && ship.objID != null && team >= 0 && team < teamCaptains.Length)
            {
            // HasKnownParts runs before the mass loop, so every prefab lookup below is in range.
            if (ship.objID.Length > 1000 || !HasKnownParts(ship))
            {
                return false;
            }
            //does it have accurate mass
            float ag = 0f;
            // Sums the part masses; for example, parts of 100, 250 and 50 give 400, which passes
            // the check below.
            foreach (int a in ship.objID)
            {
                ag += buildPrefabs.bpf.prefabs[a].GetComponent<cubeProps>().mass;
            }
            if (ag <= 0 || ag > 30000 || ship.objID.Length > 1000)
            {
                return false;
            }

            //now look through captain spots to figure out if there's an opening
            int regResult = -1;
            int cap;
            int aic = 0;
            // The loop stops at the first empty seat, so an empty seat wins even after an AI was
            // seen. Without one, aic ends at the highest-numbered AI seat: seats [player, AI, AI]
            // give aic 2.
            for (cap = 0; cap < teamCaptains[team].Length; cap++)
            {
                //empty is fine
                if (teamCaptains[team][cap] == null)
                {
                    regResult = 0;
                    break;
                } else
                {
                    //if there is a cpt there check if it's an ai
                    if (teamCaptains[team][cap] != null && teamCaptains[team][cap].tag == "ai")
                    {
                        regResult = 1;
                        aic = cap;
                    }
                }
            }
            if (regResult == 0)
            {
                // The sender's old seat, with its ship mass and any crew, is released before the
                // new one is taken. Otherwise the player could hold two seats.
                abandonPost(sender);
                teamCaptains[team][cap] = sender;
                sender.GetComponent<lobbyPlayerManager>().setPosition(cap, -1, team);
                configureCaptainSlot(sender, team, cap);
                if (isServer)
                {
                    // The server and client paths compute the same index, because
                    // teamCaptains[0].Length equals shipsPerTeam after InitDMTM.
                    RegisterShip(cap + shipsPerTeam * team, ship, team);
                    // Clients receive the stored save so they register the same ship.
                    RpcPropogateCaptainPosition(sender, team, cap, false, captainShips[cap + shipsPerTeam * team]);
                }
                else
                {
                    RegisterShip(cap + teamCaptains[0].Length * team, ship, team);
                }
                return true;
            }
            else if (regResult == 1)
            {
                // The AI's ship is still in captainShips here, so the RegisterShip call below
                // subtracts its mass before adding the player's. RpcEmptyByID makes remote clients
                // drop their AI copy before the player's position arrives.
                Destroy(teamCaptains[team][aic]);
                configureAICaptainSlot(false, team, aic);
                RpcEmptyByID(team, aic);
                abandonPost(sender);
                teamCaptains[team][aic] = sender;
                sender.GetComponent<lobbyPlayerManager>().setPosition(aic, -1, team);
                configureCaptainSlot(sender, team, aic);
                if (isServer)
                {
                    RegisterShip(aic + shipsPerTeam * team, ship, team);
                    RpcPropogateCaptainPosition(sender, team, aic, false, DMTM.captainShips[aic + DMTM.shipsPerTeam * team]);
                }
                else
                {
                    RegisterShip(aic + shipsPerTeam * team, ship, team);
                }
                return true;
            }
            else
            {
                print("position filled");
                return false;
            }
        } else
        {
            return false;
        }
    }

    /// <summary>
    /// The hundreds digit of positionID is passed as the team and the tens digit as the seat; the
    /// units digit is ignored. On a server, clicking instead toggles an AI there, whose ship index
    /// equals the seat: 130 gives team 1, seat 3, ship 3.
    /// </summary>
    public void registerPlayerAsCaptain(int positionID)
    {
        if (!NetworkServer.active)
        {
            lobbyPlayerManager.localLobbyPlayer.GetComponent<lobbyPlayerManager>().CmdSendCaptainRequest(lobbyPlayerManager.localLobbyPlayer, ((int)(positionID / 100f)), ((int)((positionID - ((int)(positionID / 100f)) * 100f) / 10f)));
        }
        else
        {
            registerAICaptain(IDToCap(positionID), IDToCrew(positionID), IDToCrew(positionID));
        }
    }

    /// <summary>
    /// Clients are throttled and may not ask to captain a team they already captain. The current
    /// lock toggle is sent right after the seat request. A server cannot take a seat, so it adds an
    /// AI to the team instead.
    /// </summary>
    public void SmartRegisterPlayerAsCaptain(int t)
    {
        if (!NetworkServer.active)
        {
            if (JoinTimer < 0)
            {
                if (!(t == lobbyPlayerManager.localLobbyPM.playerTeamNum) || !(lobbyPlayerManager.localLobbyPM.playerCrewNum == -1))
                {

                    JoinTimer = 1;
                    lobbyPlayerManager.localLobbyPlayer.GetComponent<lobbyPlayerManager>().CmdSendSmartCaptainRequest(t);
                    lobbyPlayerManager.localLobbyPlayer.GetComponent<lobbyPlayerManager>().CmdSendLockRequest(lockToggle.isOn);
                }
                else
                {
                     ChatManager.chatManager.AddMessage("You already captain for this team", null, Color.red, FontStyle.Bold, false);
                }
            }
            else
            {
                ChatManager.chatManager.AddMessage("You cannot change positions so rapidly", null, Color.red, FontStyle.Bold, false);
            }
        } else
        {
            SmartRegisterAICaptain(t);
        }
    }

    /// <summary>
    /// Only a seated captain can change the lock.
    /// </summary>
    public void PlayerLockSlot()
    {
        if (lobbyPlayerManager.localLobbyPM.playerCaptainNum > -1 && lobbyPlayerManager.localLobbyPM.playerCrewNum == -1)
        {
            if (JoinTimer < 0)
            {
                JoinTimer = 1;
                lobbyPlayerManager.localLobbyPM.CmdSendLockRequest(lockToggle.isOn);
            }
            else
            {
                // When throttled, the toggle is flipped back with its first persistent listener
                // switched off, so the revert does not call this method again. The listener is
                // re-enabled afterwards.
                lockToggle.onValueChanged.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
                lockToggle.isOn = !lockToggle.isOn;
                lockToggle.onValueChanged.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
                ChatManager.chatManager.AddMessage("You cannot change crew privacy so rapidly", null, Color.red, FontStyle.Bold, false);
            }
        }
    }

    /// <summary>
    /// Server-side. The request is accepted only from the object that currently holds the captain
    /// seat it claims. The value is applied locally and pushed to every client.
    /// </summary>
    public bool LockSlot(GameObject sender, bool s)
    {
        int team = sender.GetComponent<lobbyPlayerManager>().playerTeamNum;
        int cap = sender.GetComponent<lobbyPlayerManager>().playerCaptainNum;
        int crew = sender.GetComponent<lobbyPlayerManager>().playerCrewNum;
        if (team > -1 && cap > -1 && teamCaptains[team][cap] == sender)
        {
            isCrewLocked[team][cap] = s;
            RpcLockSlot(team, cap, s);
            return true;
        } else
        { 
            return false;
        }
    }


    [ClientRpc]
    void RpcLockSlot(int team, int cap, bool s)
    {
        isCrewLocked[team][cap] = s;
    }


    /// <summary>
    /// Hundreds digit of a position id: 137 / 100 = 1.37, truncated to 1.
    /// </summary>
    public static int IDToCap(int positionID)
    {
        return (int)(positionID / 100f);
    }

    /// <summary>
    /// Tens digit of a position id: for 137, (137 - 100) / 10 = 3.7, truncated to 3.
    /// </summary>
    public static int IDToCrew(int positionID)
    {
        return (int)((positionID - ((int)(positionID / 100f)) * 100f) / 10f);
    }

    private bool IsValidSlot(int team, int captainNum)
    {
        return team >= 0 && team < teamCaptains.Length && captainNum >= 0 && captainNum < teamCaptains[team].Length;
    }

    /// <summary>
    /// Every part id must index into the prefab list. An empty part list passes, and is then
    /// rejected by the mass check.
    /// </summary>
    private static bool HasKnownParts(saveData2 ship)
    {
        int partCount = buildPrefabs.bpf.prefabs.Count();
        foreach (int a in ship.objID)
        {
            if (a < 0 || a >= partCount)
            {
                return false;
            }
        }
        return true;
    }

    public void registerPlayerAsCrew(int positionID)
    {
        // IDToCap gives the team and IDToCrew gives the seat, so 110 asks for team 1, seat 1.
        int cap = IDToCap(positionID);
        int crew = IDToCrew(positionID);
        if (!NetworkServer.active)
        {
            if (JoinTimer < 0)
            {
                JoinTimer = 1;
                // The privacy check happens on this client, using the lock values kept in sync by
                // RpcLockSlot and the lobby state.
                if (!isCrewLocked[cap][crew])
                {
                    lobbyPlayerManager.localLobbyPlayer.GetComponent<lobbyPlayerManager>().CmdSendCrewRequest(cap, crew);
                }
                else
                {
                    ChatManager.chatManager.AddMessage("This crew is private", null, Color.red, FontStyle.Bold, false);
                }
            } else
            {
                ChatManager.chatManager.AddMessage("You cannot change positions so rapidly", null, Color.red, FontStyle.Bold, false);
            }
        }
        else
        {
            ChatManager.chatManager.AddMessage("A server cannot join games", null, Color.red, FontStyle.Bold, false);
        }
    }

    public void AcceptCrewInvite(GameObject inviter)
    {
        if (inviter != null)
        {
            // Joins the inviter's own seat, read from the inviter's current team and captain
            // numbers.
            int team = inviter.GetComponent<lobbyPlayerManager>().playerTeamNum;
            int cap = inviter.GetComponent<lobbyPlayerManager>().playerCaptainNum;
            if (!NetworkServer.active)
            {
                if (JoinTimer < 0)
                {
                    JoinTimer = 1;
                    lobbyPlayerManager.localLobbyPlayer.GetComponent<lobbyPlayerManager>().CmdSendCrewRequest(team, cap);
                }
                else
                {
                    ChatManager.chatManager.AddMessage("You cannot change positions so rapidly", null, Color.red, FontStyle.Bold, false);
                }
            }
            else
            {
                ChatManager.chatManager.AddMessage("A server cannot join games", null, Color.red, FontStyle.Bold, false);
            }
        }
    }

    /// <summary>
    /// Subtracts the mass of the save previously in pos, adds the new one's, and stores it. A null
    /// ship or null part list leaves the seat null. For example, tMass 6000 with an old 2000 ship
    /// and a new 3500 ship becomes 7500. Part ids are not checked here; the captain registration
    /// methods check them before calling.
    /// </summary>
    void RegisterShip(int pos, saveData2 ship, int team)
    {
        if (captainShips[pos] != null && ( captainShips[pos].objID != null))
        {
            foreach (int s in captainShips[pos].objID)
            {
                tMass[team] -= buildPrefabs.bpf.prefabs[s].GetComponent<cubeProps>().mass;
            }
        }


        if (ship != null && ship.objID != null)
        {
            foreach (int s in ship.objID)
            {
                tMass[team] += buildPrefabs.bpf.prefabs[s].GetComponent<cubeProps>().mass;
            }
            captainShips[pos] = ship;
        } else
        {
            captainShips[pos] = null;
        }
        UpdateMassBalance();
    }

    void UpdateMassBalance()
    {
        // Team 1's share of the total mass sets the bar width out of 128.3. With 6000 and 2000,
        // the width is 0.75 * 128.3, about 96.2. With no mass on either team the shares are even.
        massBalance.sizeDelta = new Vector2((tMass[0] + tMass[1] > 0 ? tMass[0] / (tMass[0] + tMass[1]) : 0.5f)*128.3f, massBalance.sizeDelta.y);
        // Totals above 1000 show in thousands, rounded with "####": 6000 shows "6K" and 2400 shows
        // "2K". Totals of 1000 or less show "0K".
        if (tMass[0] > 1000)
        {
            t1MassText.text = Mathf.Clamp(tMass[0]/1000, 1, float.PositiveInfinity).ToString("####") + "K";
        } else
        {
            t1MassText.text = "0K";
        }
        if (tMass[1] > 1000)
        {
            t2MassText.text = Mathf.Clamp(tMass[1] / 1000, 1, float.PositiveInfinity).ToString("####") + "K";
        }
        else
        {
            t2MassText.text = "0K";
        }
    }

    /// <summary>
    /// Like SmartRegisterCaptain but for one given seat, which must be empty or hold an AI. It also
    /// runs on a joining client from OnReceiveLobbyState. It returns false if the seat holds
    /// another player.
    /// </summary>
    public bool registerCaptain(GameObject sender, int team, int captainNum, saveData2 ship = null)
    {
        if (ship != null && ship.objID != null)
        {
            if (!IsValidSlot(team, captainNum) || ship.objID.Length > 1000 || !HasKnownParts(ship))
            {
                return false;
            }

            float ag = 0f;
            foreach (int a in ship.objID)
            {
                ag += buildPrefabs.bpf.prefabs[a].GetComponent<cubeProps>().mass;
            }
            if (ag <= 0 || ag > 30000 || ship.objID.Length > 1000) {
                return false;
            }
            // An empty seat is taken directly; the AI branch below first destroys the AI and
            // clears its label on every client.
            if (teamCaptains[team][captainNum] == null)
            {

                abandonPost(sender);
                teamCaptains[team][captainNum] = sender;
                sender.GetComponent<lobbyPlayerManager>().setPosition(captainNum, -1, team);
                configureCaptainSlot(sender, team, captainNum);
                if (isServer)
                {
                    RegisterShip(captainNum + shipsPerTeam * team, ship, team);
                    RpcPropogateCaptainPosition(sender, team, captainNum, false, captainShips[captainNum + shipsPerTeam * team]);
                }
                else
                {
                    RegisterShip(captainNum + teamCaptains[0].Length * team, ship, team);
                }
                return true;
            }
            else if (teamCaptains[team][captainNum] != null && teamCaptains[team][captainNum].tag == "ai")
            {
                Destroy(teamCaptains[team][captainNum]);
                configureAICaptainSlot(false, team, captainNum);
                RpcEmptyByID(team, captainNum);
                abandonPost(sender);
                teamCaptains[team][captainNum] = sender;
                sender.GetComponent<lobbyPlayerManager>().setPosition(captainNum, -1, team);
                configureCaptainSlot(sender, team, captainNum);
                if (isServer)
                {
                    RegisterShip(captainNum + shipsPerTeam * team, ship, team);
                    RpcPropogateCaptainPosition(sender, team, captainNum, false, captainShips[captainNum + shipsPerTeam * team]);
                }
                else
                {
                    RegisterShip(captainNum + shipsPerTeam * team, ship, team);
                }
                return true;
            }
            else
            {
                print("position filled");
                return false;
            }
        }
        else
        {
            return false;
        }
    }
    //to be called when someone abandons a post
    [ClientRpc]
    public void RpcAbandonPost(GameObject traitor)
    {
        // A host has already cleared the seat on the server, and may have seated the player anew
        // since; running it here would clear that seat and send the Rpc again.
        if (isServer)
        {
            return;
        }
        abandonPost(traitor);
    }

    /// <summary>
    /// Clients destroy their local AI copy for the seat, reset the label and remove the ship's mass
    /// from the team total. A host has already done so on the server, where the seat may by now
    /// hold the player who replaced the AI, so only remote clients apply it.
    /// </summary>
    [ClientRpc]
    public void RpcEmptyByID(int team, int captainNum)
    {
        if (isServer)
        {
            return;
        }
        // Only an AI object is destroyed; a player seen here keeps its object and only the seat
        // label and ship are reset.
        if (teamCaptains[team][captainNum].tag == "ai")
        {
            Destroy(teamCaptains[team][captainNum]);
        }
        DMManager.mainMenu.GetComponent<DMManager>().captainSlots[4 * team + captainNum].transform.GetChild(2).gameObject.GetComponent<Text>().text = "No Captain";
        // Same flat index as everywhere else: team * shipsPerTeam + seat.
        RegisterShip(team * shipsPerTeam + captainNum, null, team);
        RedrawPlayerList();
    }

    /// <summary>
    /// Clients only, throttled like seat requests; the server handles the move through CmdSpectate.
    /// </summary>
    public void Spectate()
    {
        if (NetworkClient.active)
        {
            if (DMTM.JoinTimer < 0)
            {
                DMTM.JoinTimer = 1;
                lobbyPlayerManager.localLobbyPM.CmdSpectate();
            } else
            {
                ChatManager.chatManager.AddMessage("You cannot change positions so rapidly", null, Color.red, FontStyle.Bold, false);
            }
        }
    }

    public void emptyAISlot(PopupMenu p)
    {
        // Popup ids encode team in the tens digit and seat in the units digit, so 13 is team 1,
        // seat 3. This is a different scheme from the position ids above.
        int team = p.id / 10;
        int captainNum = p.id % 10;

        if (!isServer)
        {
            lobbyPlayerManager.localLobbyPM.CmdRequestRemoveAI(team, captainNum);
        }
        else
        {
            emptyAISlot(team, captainNum);
        }
    }

    /// <summary>
    /// Server-side. Only an AI seat is emptied; an empty seat, a player's seat or an invalid seat
    /// is ignored.
    /// </summary>
    public void emptyAISlot (int team, int captainNum)
    {
        if (!IsValidSlot(team, captainNum) || teamCaptains[team][captainNum] == null)
        {
            return;
        }
        if (teamCaptains[team][captainNum].tag == "ai")
        {
            unready();
            Destroy(teamCaptains[team][captainNum]);
            // Replacing the save subtracts the AI ship's mass from the team total.
            RegisterShip(captainNum + team * shipsPerTeam, new saveData2(), team);
            configureAICaptainSlot(false, team, captainNum);
            RpcEmptyByID(team, captainNum);
        }
    }

    /// <summary>
    /// Server-side toggle. An empty seat gets a newly spawned AI unless MaxAI AIs already exist; an
    /// AI seat is emptied; a player's seat is left alone. It returns false only for an invalid seat
    /// or the AI limit, and true otherwise.
    /// </summary>
    public bool registerAICaptain(int team, int captainNum, int ship)
    {
        if (!IsValidSlot(team, captainNum))
        {
            return false;
        }

        if (teamCaptains[team][captainNum] == null)
        {
            if (GameObject.FindGameObjectsWithTag("ai").Length >= MaxAI)
            {
                return false;
            }
            unready();
            GameObject o = Instantiate(AIPlayer);
            // Spawns the AI over the network before it is seated.
            NetworkServer.Spawn(o);
            teamCaptains[team][captainNum] = o;
            o.GetComponent<AILobbyPlayer>().captainNum = captainNum;
            o.GetComponent<AILobbyPlayer>().teamNum = team;
            o.GetComponent<AILobbyPlayer>().ship = ship;
            RegisterShip(captainNum + team * shipsPerTeam, o.GetComponent<AILobbyPlayer>().GetShipSave(), team);
            // The GameObject passes as the bool through Unity's implicit Object-to-bool
            // conversion, which is true for a live object, so the label reads "AI Captain".
            configureAICaptainSlot(o, team, captainNum);
            if (isServer)
                RpcPropogateCaptainPosition(null, team, captainNum, true, new saveData2());
        }
        else if (teamCaptains[team][captainNum].tag == "ai")
        {
            unready();
            Destroy(teamCaptains[team][captainNum]);
            RegisterShip(captainNum + team * shipsPerTeam, new saveData2(), team);
            configureAICaptainSlot(false, team, captainNum);
            RpcEmptyByID(team, captainNum);
        }
        else
        {
            print("position filled");
        }
        return true;
    }

    /// <summary>
    /// Puts an AI in the first empty seat of the team, with its ship index equal to that seat. It
    /// returns false for a bad team or the AI limit. A full team only prints and still returns
    /// true.
    /// </summary>
    public bool SmartRegisterAICaptain(int team)
    {
        if (team < 0 || team >= teamCaptains.Length)
        {
            return false;
        }
        int regResult = -1;
        int cap;
        for (cap = 0; cap < teamCaptains[team].Length; cap++)
        {
            if (teamCaptains[team][cap] == null)
            {
                regResult = 0;
                break;
            }
        }
        if (regResult == 0)
        {
            if (GameObject.FindGameObjectsWithTag("ai").Length >= MaxAI)
            {
                return false;
            }
            GameObject o = Instantiate(AIPlayer);
            teamCaptains[team][cap] = o;
            o.GetComponent<AILobbyPlayer>().captainNum = cap;
            o.GetComponent<AILobbyPlayer>().teamNum = team;
            o.GetComponent<AILobbyPlayer>().ship = cap;
            RegisterShip(cap + team * shipsPerTeam, o.GetComponent<AILobbyPlayer>().GetShipSave(), team);
            configureAICaptainSlot(o, team, cap);
            if (isServer)
                RpcPropogateCaptainPosition(null, team, cap, true, new saveData2());
        }
        else
        {
            print("position filled");
        }
        return true;
    }

    /// <summary>
    /// Mirrors a captain change on every remote client; a host has already made it on the server.
    /// For an AI, the client creates its own AI object and loads the built-in ship for that seat
    /// number.
    /// </summary>
    [ClientRpc]
    void RpcPropogateCaptainPosition(GameObject sender, int team, int captainNum, bool AI, saveData2 ship)
    {
        if (isServer)
        {
            return;
        }
        if (!AI)
        {
            unready();
            lobbyPlayerManager o = sender.GetComponent<lobbyPlayerManager>();
            abandonPost(sender);
            teamCaptains[team][captainNum] = sender;
            o.setPosition(captainNum, -1, team);
            configureCaptainSlot(sender, team, captainNum);
            RegisterShip(captainNum + shipsPerTeam * team, ship, team);
            // Writes the same index RegisterShip just used, since teamCaptains[0].Length equals
            // shipsPerTeam.
            captainShips[team * teamCaptains[0].Length + captainNum] = ship;

            //assuming a player is a captain or a crew, so no ship, and the ship updates iff the player is on same team and captain number
            if (o.playerCaptainNum == lobbyPlayerManager.localLobbyPlayer.GetComponent<lobbyPlayerManager>().playerCaptainNum)
            {
                brManager.BuildCaptainsShip();
            }
        }
        else
        {
            unready();
            GameObject o = Instantiate(AIPlayer);
            teamCaptains[team][captainNum] = o;
            o.GetComponent<AILobbyPlayer>().captainNum = captainNum;
            o.GetComponent<AILobbyPlayer>().teamNum = team;
            o.GetComponent<AILobbyPlayer>().ship = captainNum;
            captainShips[captainNum + team * teamCaptains[0].Length] = ship;
            // For an AI, sender is null, so this first sets the label to "No Captain" and the next
            // line replaces it with "AI Captain".
            configureCaptainSlot(sender, team, captainNum);
            configureAICaptainSlot(true, team, captainNum);
            // Loads the built-in AI ship text for this seat number, so the client's AI ship index
            // follows the seat.
            RegisterShip(captainNum + team * shipsPerTeam, AirshipGenerator.TextToSave(AIPlayer.GetComponent<AILobbyPlayer>().gmdPrefab.aiShips[captainNum].bytes), team); 
        }
    }

    /// <summary>
    /// Runs after every Update, so all seat changes in a frame are drawn by a single rebuild.
    /// </summary>
    private void LateUpdate()
    {
        if (doRedraw)
        {
            doRedraw = false;
            DoRedrawPlayerList();
        }
    }

    /// <summary>
    /// Removes a player from whatever seat they hold and updates the UI; a null player is ignored.
    /// A captain's ship mass and lock are cleared, and on the server the crew of that seat is
    /// removed too. A crew member is just taken out of their captain's set.
    /// </summary>
    public void abandonPost(GameObject traitor)
    {
        if (traitor == null)
        {
            return;
        }
        lobbyPlayerManager traitorManager = traitor.GetComponent<lobbyPlayerManager>();
        if (NetworkServer.active)
        {

            // On the server the removal is broadcast first, while the player's position still
            // names the seat being left.
            RpcAbandonPost(traitor);
        }
        if (traitorManager.playerTeamNum > -1 && traitorManager.playerCaptainNum > -1)
        {
            //no crew and on the spot
            if (traitorManager.playerCrewNum < 0 && teamCaptains[traitorManager.playerTeamNum][traitorManager.playerCaptainNum] == traitor)
            {
                unready();
                int bt = traitorManager.playerTeamNum;
                int bc = traitorManager.playerCaptainNum;
                if (captainShips[traitorManager.playerTeamNum * teamCaptains[0].Length + traitorManager.playerCaptainNum] != null && captainShips[traitorManager.playerTeamNum * teamCaptains[0].Length + traitorManager.playerCaptainNum].objID != null)
                {
                    foreach (int s in captainShips[traitorManager.playerTeamNum * teamCaptains[0].Length + traitorManager.playerCaptainNum].objID)
                    {
                        tMass[traitorManager.playerTeamNum] -= buildPrefabs.bpf.prefabs[s].GetComponent<cubeProps>().mass;
                    }
                }
                UpdateMassBalance();
                isCrewLocked[traitorManager.playerTeamNum][traitorManager.playerCaptainNum] = false;
                // The seat keeps an empty save rather than null.
                captainShips[traitorManager.playerTeamNum * teamCaptains[0].Length + traitorManager.playerCaptainNum] = new saveData2();
                configureCaptainSlot(null, traitorManager.playerTeamNum, traitorManager.playerCaptainNum);
                teamCaptains[traitorManager.playerTeamNum][traitorManager.playerCaptainNum] = null;
                if (NetworkServer.active)
                {
                    // The crew is copied into a list first because each abandonPost call below
                    // removes that member from this same set. Changing a HashSet while enumerating
                    // it throws InvalidOperationException.
                    List<GameObject> disenfranchisedCrew = new List<GameObject>();
                    foreach (GameObject a in teamCrews[bt][bc])
                    {
                        if (a != null & a != traitor)
                        { 
                            disenfranchisedCrew.Add(a);
                        }
                    }
                    foreach (GameObject a in disenfranchisedCrew)
                    {
                        abandonPost(a);
                    }
                    // Only the server resets the player's own position, to no team, seat or crew.
                    traitorManager.setPosition(-1, -1, -1);
                }
            }
            else if (traitorManager.playerCrewNum > 0)
            {
                // The local player is unreadied when someone leaves a crew under the same captain
                // number.
                if (lobbyPlayerManager.localLobbyPM != null && (traitorManager.playerCaptainNum == lobbyPlayerManager.localLobbyPM.playerCaptainNum))
                {
                    unready();
                }
                teamCrews[traitorManager.playerTeamNum][traitorManager.playerCaptainNum].Remove(traitor);
                configureCrewSlot(null, traitorManager.playerTeamNum, traitorManager.playerCaptainNum);
                if (NetworkServer.active)
                {
                    traitorManager.setPosition(-1, -1, -1);
                }
            }
        }
        RedrawPlayerList();
    }

    /// <summary>
    /// The UI slot index is 4 * team + captainNum. newCap must be a player with a
    /// lobbyPlayerManager; AI seats use configureAICaptainSlot.
    /// </summary>
    void configureCaptainSlot(GameObject newCap, int team, int captainNum)
    {
        if (newCap != null)
        {
            DMManager.mainMenu.GetComponent<DMManager>().captainSlots[4 * team + captainNum].transform.GetChild(2).gameObject.GetComponent<Text>().text = newCap.GetComponent<lobbyPlayerManager>().alias;
        } else
        {
            DMManager.mainMenu.GetComponent<DMManager>().captainSlots[4 * team + captainNum].transform.GetChild(2).gameObject.GetComponent<Text>().text = "No Captain";
        }
        RedrawPlayerList();
    }

    public void RedrawPlayerList()
    {
        doRedraw = true;
    }

    /// <summary>
    /// Rebuilds the player list by moving badges to the end in order: each team's captains, each
    /// followed by their crew, team 0 before team 1, then players with no seat. Colors follow team
    /// * 4 + seat, and ready state shows green or red.
    /// </summary>
    void DoRedrawPlayerList()
    {
        for (int t = 0; t < 2; t++)
        {
            int cap = 0;
            foreach (GameObject captain in teamCaptains[t])
            {
                if (captain != null)
                {
                    if (captain.tag != "ai")
                    {
                        lobbyPlayerManager pm = captain.GetComponent<lobbyPlayerManager>();
                        pm.pb.rt.SetAsLastSibling();
                        pm.pb.nameTagBackground.color = teamCaptainColor[t * 4 + cap];
                        pm.pb.SetMode(lobbyPlayerManager.pbMode.captain);
                        if (pm.GetComponent<NetworkLobbyPlayer>().readyToBegin)
                        {
                            pm.pb.isYouFlag.color = Color.green;
                        }
                        else
                        {
                            pm.pb.isYouFlag.color = Color.red;
                        }
                    }
                    else
                    {
                        AILobbyPlayer aipm = captain.GetComponent<AILobbyPlayer>();
                        aipm.pb.rt.SetAsLastSibling();
                        aipm.pb.nameTagBackground.color = teamCaptainColor[t * 4 + cap];
                        aipm.pb.team = t;
                        aipm.pb.captain = cap;
                        aipm.pb.SetMode(lobbyPlayerManager.pbMode.captain);
                        // AI captains always show as ready.
                        aipm.pb.isYouFlag.color = Color.green;
                    }
                    foreach (GameObject crew in teamCrews[t][cap])
                    {
                        if (crew != null)
                        {
                            lobbyPlayerManager pm = crew.GetComponent<lobbyPlayerManager>();
                            pm.pb.rt.SetAsLastSibling();
                            pm.pb.nameTagBackground.color = teamCaptainColor[t * 4 + cap];
                            pm.pb.team = t;
                            pm.pb.captain = cap;
                            pm.pb.SetMode(lobbyPlayerManager.pbMode.crew);
                            if (pm.GetComponent<NetworkLobbyPlayer>().readyToBegin)
                            {
                                pm.pb.isYouFlag.color = Color.green;
                            }
                            else
                            {
                                pm.pb.isYouFlag.color = Color.red;
                            }
                        }
                    }
                }
                // The counter also advances past empty seats, so it keeps matching the seat index
                // used for colors and crews.
                cap++;
            }
        }
        foreach (GameObject p in GameObject.FindGameObjectsWithTag("Player"))
        {
            lobbyPlayerManager pm = p.GetComponent<lobbyPlayerManager>();
            // Players with no captain number are unseated and get the neutral white style.
            if (pm.playerCaptainNum < 0)
            {
                pm.pb.rt.SetAsLastSibling();
                pm.pb.nameTagBackground.color = Color.white;
                pm.pb.team = -1;
                pm.pb.captain = -1;
                pm.pb.SetMode(lobbyPlayerManager.pbMode.captain);
                if (pm.GetComponent<NetworkLobbyPlayer>().readyToBegin)
                {
                    pm.pb.isYouFlag.color = Color.green;
                }
                else
                {
                    pm.pb.isYouFlag.color = Color.red;
                }
            }
        }
        if (lobbyPlayerManager.localLobbyPM != null)
        {
            // The local player's own flag is gold, overriding the ready color set above.
            lobbyPlayerManager.localLobbyPM.pb.isYouFlag.color = gold;
        }
    }

    public void configureAICaptainSlot(bool fill, int team, int captainNum)
    {
        if (fill)
        {
            DMManager.mainMenu.GetComponent<DMManager>().captainSlots[4 * team + captainNum].transform.GetChild(2).gameObject.GetComponent<Text>().text = "AI Captain";
        }
        else
        {
            DMManager.mainMenu.GetComponent<DMManager>().captainSlots[4 * team + captainNum].transform.GetChild(2).gameObject.GetComponent<Text>().text = "No Captain";
        }
        RedrawPlayerList();
    }

    /// <summary>
    /// Adds sender to a seat's crew, up to four members; a full or invalid seat is ignored. The
    /// sender's previous seat is released first. The server ignores a repeat request for the seat
    /// the sender already crews.
    /// </summary>
    public void registerCrew(GameObject sender, int team, int captainNum)
    {
        if (!IsValidSlot(team, captainNum))
        {
            return;
        }
        if (isServer && teamCrews[team][captainNum].Contains(sender))
        {
            return;
        }
        if (teamCrews[team][captainNum].Count() < 4)
        {
            abandonPost(sender);
            teamCrews[team][captainNum].Add(sender);
            sender.GetComponent<lobbyPlayerManager>().setPosition(captainNum, 1, team);
            configureCrewSlot(sender, team, captainNum);
            if (sender == lobbyPlayerManager.localLobbyPlayer)
            {
                // The local player's view rebuilds the captain's ship as soon as they join a crew.
                brManager.BuildCaptainsShip();
            }
            if (isServer)
            {
                RpcPropogateCrewPosition(sender, team, captainNum);
            }
        }
    }

    //to be called to configure crew slots
    private void configureCrewSlot(GameObject newCap, int team, int captainNum)
    {
        // Both branches write the same count, such as "3 / 4"; newCap only chooses the branch.
        if (newCap != null)
        {
            //change lobby info
            DMManager.mainMenu.GetComponent<DMManager>().crewSlots[4 * team + captainNum].transform.GetChild(3).gameObject.GetComponent<Text>().text = teamCrews[team][captainNum].Count.ToString() + " / 4";
        }
        else
        {
            DMManager.mainMenu.GetComponent<DMManager>().crewSlots[4 * team + captainNum].transform.GetChild(3).gameObject.GetComponent<Text>().text = teamCrews[team][captainNum].Count.ToString() + " / 4";
        }
        RedrawPlayerList();
    }

    /// <summary>
    /// Mirrors a crew change on remote clients; a host has already made it on the server. The old
    /// seat is left before the new one is taken, as in registerCrew.
    /// </summary>
    [ClientRpc]
    void RpcPropogateCrewPosition(GameObject sender, int team, int captainNum)
    {
        if (isServer)
        {
            return;
        }
        abandonPost(sender);
        teamCrews[team][captainNum].Add(sender);
        sender.GetComponent<lobbyPlayerManager>().setPosition(captainNum, 1, team);
        configureCrewSlot(sender, team, captainNum);
        if (sender == lobbyPlayerManager.localLobbyPlayer)
        {
            brManager.BuildCaptainsShip();
        }
    }

    /// <summary>
    /// Server handler for message 103. It runs as a coroutine on the singleton so the reply can be
    /// spread out with pauses.
    /// </summary>
    public static void OnRequestLobbyState(NetworkMessage netMsg)
    {
        DMTM.StartCoroutine(DMTM.DispenseLobbyState(netMsg));
    }

    /// <summary>
    /// Sends a new client the lobby in a fixed order. First comes the seat count as message 108,
    /// then a 0.2 s pause. Then comes one message 104 per other player, then one per AI captain,
    /// 0.1 s apart. The order matters because applying the seat count runs InitDMTM on the client,
    /// which wipes any seats already applied. A client whose version string differs is told why
    /// (message 109, reason 0) and disconnected before anything else is sent.
    /// </summary>
    IEnumerator DispenseLobbyState(NetworkMessage netMsg)
    {
        requestLobbyState newMsg = netMsg.ReadMessage<requestLobbyState>();
        if (newMsg.version != DMTM.version)
        {
            NetworkServer.SendToClient(netMsg.conn.connectionId, 109, new DMManager.RejectPlayer());
            netMsg.conn.Disconnect();
            yield break;
        }
        LobbySize lobSize = new LobbySize();
        DMTeamManager dmtm = DMTeamManager.DMTM.GetComponent<DMTeamManager>();
        lobSize.SPT = dmtm.shipsPerTeam;
        NetworkServer.SendToClient(netMsg.conn.connectionId, 108, lobSize);
        //after giving size, wait a bit for the client to process it
        yield return new WaitForSeconds(0.2f);
        NetworkConnection[] conns = NetworkServer.connections.ToArray(); 
        //now iterate through all lobby players and send relevant info to the new player, so they can effectively construct the lobby state
        foreach (NetworkConnection conn in conns)
        {
            // Skips the requester itself and connections that have no player yet.
            if (conn != null && conn != netMsg.conn && conn.playerControllers.Count > 0)
            {
                if (netMsg.conn != null)
                {
                    returnLobbyState playerLobState = new returnLobbyState();
                    //if the player exists
                    if (conn.playerControllers.Count > 0)
                    {
                        //make a message out of critical information
                        lobbyPlayerManager co = conn.playerControllers[0].gameObject.GetComponent<lobbyPlayerManager>();
                        playerLobState.player = co.gameObject;
                        playerLobState.teamNum = co.playerTeamNum;
                        playerLobState.captainNum = co.playerCaptainNum;
                        playerLobState.isAI = false;
                        playerLobState.crewNum = co.playerCrewNum;
                        // Only captains carry a lock state; crew and unseated entries leave it
                        // false.
                        if (playerLobState.teamNum > -1 && playerLobState.captainNum > -1 && playerLobState.crewNum == -1)
                        {
                            playerLobState.crewLocked = DMTM.GetComponent<DMTeamManager>().isCrewLocked[playerLobState.teamNum][playerLobState.captainNum];
                        }
                        playerLobState.ship = co.playerShip;
                        NetworkServer.SendToClient(netMsg.conn.connectionId, 104, playerLobState);
                    }
                    yield return new WaitForSeconds(0.1f);
                }
            }
        }
        //now iterate through all ais
        foreach (GameObject[] team in DMTeamManager.DMTM.GetComponent<DMTeamManager>().teamCaptains)
        {
            foreach (GameObject player in team)
            {
                if (player != null && netMsg.conn != null)
                {
                    returnLobbyState playerLobState = new returnLobbyState();
                    // Only AI seats are sent here, since human captains were already sent with
                    // their connections above.
                    if (player.tag == "ai")
                    {
                        playerLobState.player = null;
                        playerLobState.teamNum = player.GetComponent<AILobbyPlayer>().teamNum;
                        playerLobState.captainNum = player.GetComponent<AILobbyPlayer>().captainNum;
                        playerLobState.isAI = true;
                        playerLobState.aiShip = player.GetComponent<AILobbyPlayer>().ship;
                        NetworkServer.SendToClient(netMsg.conn.connectionId, 104, playerLobState);
                        yield return new WaitForSeconds(0.1f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Client handler for message 108. It goes through SetShipsPerTeam for the clamp and, through
    /// InitDMTM, clears all seats, which is why this must arrive before any seat entry.
    /// </summary>
    public static void OnReceiveLobbySize(NetworkMessage netMsg)
    {

        LobbySize c = netMsg.ReadMessage<LobbySize>();
        DMTM.GetComponent<DMTeamManager>().SetShipsPerTeam(c.SPT.ToString());
    }

    /// <summary>
    /// Client handler for message 104; it applies one seat entry.
    /// </summary>
    public static void OnReceiveLobbyState(NetworkMessage netMsg)
    {
        returnLobbyState r = netMsg.ReadMessage<returnLobbyState>();
        if (r.player != null)
        {
            // The ship is stored before registering, because registerCaptain validates this same
            // save.
            r.player.GetComponent<lobbyPlayerManager>().playerShip = r.ship;
            r.player.GetComponent<lobbyPlayerManager>().SetShip(r.ship);
            //if it's a captain
            if (r.crewNum < 0 & r.captainNum >= 0)
            {
                DMTM.GetComponent<DMTeamManager>().registerCaptain(r.player, r.teamNum, r.captainNum, r.ship);
                DMTM.GetComponent<DMTeamManager>().isCrewLocked[r.teamNum][r.captainNum] = r.crewLocked;
            }
            //if it's a crew member
            else if (r.crewNum >= 0)
            {
                DMTM.GetComponent<DMTeamManager>().registerCrew(r.player, r.teamNum, r.captainNum);
            }
        }
        else if (r.isAI)
        {
            DMTM.registerAICaptain(r.teamNum, r.captainNum, r.aiShip);
        }
        else
        {
            print("error loading list");
            DMManager.mainMenu.disconnect();
        }
    }

    /// <summary>
    /// Fallback: 45 seconds after starting, the match starts with whoever has readied, unless
    /// readyPlayer has already started it.
    /// </summary>
    public IEnumerator StartAnyway()
    {
        yield return new WaitForSeconds(45f);
        if (!skipAnyway)
        {
            skipAnyway = true;
            startDMGame();
        }
    }

    /// <summary>
    /// Server-side. It records the pair of game and lobby objects, copies the alias, and starts
    /// once as many players have readied as are connected.
    /// </summary>
    public void readyPlayer(GameObject gamePlayer, GameObject lobbyPlayer)
    {
        readiedPlayers += 1;
        readyGamePlayerList.Add(gamePlayer);
        gamePlayer.GetComponent<playerHP>().alias = lobbyPlayer.GetComponent<lobbyPlayerManager>().alias;
        readyLobbyPlayerList.Add(lobbyPlayer);
        if (readiedPlayers >= NetworkManager.singleton.numPlayers && !skipAnyway)
        {
            print("starting legit");
            skipAnyway = true;
            startDMGame();
 
        }
    }

    [ClientRpc]
    public void RpcSyncInGameAlias(GameObject player, string alias)
    {
        player.GetComponent<playerHP>().SetAlias(alias);
    }

    /// <summary>
    /// Clients only. Readying is allowed after 60 seconds of lobby time; pressing while already
    /// ready, or too early, unreadies instead.
    /// </summary>
    public void readyUp()
    {
        if (!isServer)
        {
            NetworkLobbyPlayer player = lobbyPlayerManager.localLobbyPlayer.GetComponent<NetworkLobbyPlayer>();
            if (!player.readyToBegin && lobbyTimer > 60)
            {
                player.SendReadyToBeginMessage();
                DMManager.mainMenu.GetComponent<DMManager>().readyUpButton.GetComponent<Button>().targetGraphic.color = readyColor;
                DMManager.mainMenu.GetComponent<DMManager>().readyUpButton.GetComponentInChildren<Text>().text = "Unready";
            }
            else
            {
                unready();
            }
        }
    }
    /// <summary>
    /// Does nothing on the server. On a client it clears ready state whenever a seat change calls
    /// it.
    /// </summary>
    public void unready()
    {
        if (!isServer)
        {
            if (NetworkClient.active && lobbyPlayerManager.localLobbyPlayer != null && lobbyPlayerManager.localLobbyPlayer.GetComponent<NetworkLobbyPlayer>() != null)
            {
                lobbyPlayerManager.localLobbyPlayer.GetComponent<NetworkLobbyPlayer>().SendNotReadyToBeginMessage();
                DMManager.mainMenu.GetComponent<DMManager>().readyUpButton.GetComponent<Button>().targetGraphic.color = unreadyColor;
                DMManager.mainMenu.GetComponent<DMManager>().readyUpButton.GetComponentInChildren<Text>().text = "Ready Up";
            }
        }
    }

    /// <summary>
    /// Starts the staggered launch together with a 130-second watchdog.
    /// </summary>
    public void startDMGame()
    {
        StartCoroutine(StaggerStart());
        StartCoroutine(AbortIfError());
    }

    /// <summary>
    /// Cancels with -2 if the match has not been marked as started 130 seconds after launch.
    /// </summary>
    IEnumerator AbortIfError()
    {
        yield return new WaitForSeconds(130);
        if (GMData.GMDataScript && GMData.GMDataScript.matchStarted)
        {
            //if there's a gmd and the match has begun, no action is needed
        } else
        { 
            print("error abortion");
            endDeathmatch(-2);
        }
    }

    /// <summary>
    /// Puts every readied player who has a team into the game's team lists, 0.05 s apart. Each is
    /// sent their crewmates and scoreboard slot, then ships are spawned.
    /// </summary>
    IEnumerator StaggerStart()
    {
        matchBegun = true;
        int i = 0;
        for (int j = 0; j < readiedPlayers; j++)
        {
            if (readyLobbyPlayerList[j] != null && readyGamePlayerList[j] != null)
            {
                GameObject ps = readyLobbyPlayerList[j];
                GameObject game = readyGamePlayerList[j];
                if (ps.GetComponent<lobbyPlayerManager>().playerTeamNum >= 0)
                {
                    // Collects every readied game player on the same team and captain number, the
                    // player included, as the crew list for this player.
                    List<GameObject> t = new List<GameObject>();
                    game.GetComponent<playerHP>().Networkteam = ps.GetComponent<lobbyPlayerManager>().playerTeamNum;
                    GMData.GMDataScript.livingPlayers[game.GetComponent<playerHP>().team].Add(game);
                    lobbyPlayerManager pm1 = ps.GetComponent<lobbyPlayerManager>();
                    int k = 0;
                    foreach (GameObject lobbyPlayer in readyLobbyPlayerList)
                    {
                        if (lobbyPlayer != null)
                        {
                            lobbyPlayerManager pm2 = lobbyPlayer.GetComponent<lobbyPlayerManager>();
                            if (pm2.playerTeamNum == pm1.playerTeamNum && pm2.playerCaptainNum == pm1.playerCaptainNum)
                            {
                                t.Add(readyGamePlayerList[k]);
                            }
                        }
                        k++;
                    }
                    // i counts only players placed on a team, so scoreboard slots are 0, 1, 2 and
                    // so on without gaps.
                    game.GetComponent<commands>().scoreboardPosition = i;
                    // The moderator flag compares the player's address, with its first seven
                    // characters dropped, against serverInfo.moderators.
                    RpcSetPlayerTeam(game, ps.GetComponent<lobbyPlayerManager>().playerTeamNum, ps.GetComponent<lobbyPlayerManager>().playerCaptainNum, ps.GetComponent<lobbyPlayerManager>().playerCrewNum == -1, serverInfo.moderators.Contains(ps.GetComponent<NetworkLobbyPlayer>().connectionToClient.address.Substring(7)), t.ToArray(), i);
                    i += 1;
                }
                yield return new WaitForSeconds(0.05f);
            }           
        }
        StartCoroutine(releaseAllPlayers());
    }

    /// <summary>
    /// A winner of -2 cancels: clients return to the hangar and the lobby is refreshed at once. Any
    /// other value shows that team's victory and refreshes the lobby 10 seconds later.
    /// </summary>
    public void endDeathmatch(int winner)
    {
        RpcEndDeathmatchForPlayers(winner);
        if (winner == -2)
        {

            DMManager.mainMenu.GetComponent<DMManager>().refreshLobby();
        }
        else
        {
            StartCoroutine(DelayedEnd());
        }
    }

    public IEnumerator DelayedDC(NetworkConnection conn)
    {
        yield return new WaitForSeconds(1);
        if (conn != null)
            conn.Disconnect();
    }

    IEnumerator DelayedEnd()
    {
        yield return new WaitForSeconds(10);
        DMManager.mainMenu.GetComponent<DMManager>().refreshLobby();
    }

    /// <summary>
    /// The server seats the AI directly; clients ask the server to do it.
    /// </summary>
    public void AddAI(int team)
    {
        if (NetworkServer.active)
        {
            SmartRegisterAICaptain(team);
        } else
        {
            lobbyPlayerManager.localLobbyPM.CmdRequestAI(team);
        }
    }

    [ClientRpc]
    void RpcEndDeathmatchForPlayers(int winner)
    {
        if (winner == -2)
        {
            DMManager.mainMenu.GetComponent<DMManager>().toHangar();
        }
        else
        {
            UI_HUDManager.HUDCanvas.VictoryMessage(winner);
        }
    }

    [ClientRpc]
    void RpcSetPlayerTeam(GameObject player, int team, int captainNum, bool captain, bool mod, GameObject[] crew, int scp)
    {
        // On a host the server has already set the team and scoreboard slot in StaggerStart.
        if (isServer)
        {
            return;
        }
        player.GetComponent<playerHP>().Networkteam = team;
        player.GetComponent<playerHP>().ConfigureEyeColor(captain, mod);
        player.GetComponent<commands>().scoreboardPosition = scp;
        // Only the local player stores their crewmates, switches to the battle UI, and has
        // controls and cursor locked until release.
        if (player == playercontrol.localPC)
        {
            playercontrol.localPC.GetComponent<playerCrewManager>().crewMates = new List<GameObject>(crew);
            DMManager.mainMenu.GetComponent<DMManager>().configureForBattle();
            playercontrol.localPC.GetComponent<playercontrol>().lockControls();
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    bool SpawnAIShips()
    {

        foreach (GameObject g in GameObject.FindGameObjectsWithTag("ai"))
        {
            g.GetComponent<AILobbyPlayer>().SpawnInShip();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Does nothing if the match is already running. Otherwise it waits 4 s, spawns each seat's
    /// ship in turn, moves captains and crews aboard, and releases everyone once no "newNode"
    /// objects remain.
    /// </summary>
    IEnumerator releaseAllPlayers()
    {
        if (GMData.GMDataScript && GMData.GMDataScript.matchStarted)
        {
        } else
        {
            print("releasing");
            yield return new WaitForSeconds(4f);
            spawnManager spm = GameObject.FindGameObjectWithTag("spawnMan").GetComponent<spawnManager>();
            GameObject[][] spawnedShips = new GameObject[2][];
            spawnedShips[0] = new GameObject[4];
            spawnedShips[1] = new GameObject[4];
            print("spawning ships");
            for (int i = 0; i < 2; i++)
            {
                int cap = 0;
                foreach (GameObject g in teamCaptains[i])
                {
                    // Seats with no save or an empty part list get no ship and are skipped.
                    if (captainShips[cap + shipsPerTeam * i] == null || captainShips[cap + shipsPerTeam * i].objID == null || captainShips[cap + shipsPerTeam * i].objID.Length == 0)
                    {
                        cap++;
                    } else
                    {
                        bool ai = false;
                        if (g != null && g.CompareTag("ai"))
                        {
                            ai = true;
                        }
                        workingShip = null;
                        // Spawn points are laid out four per team, so team 1 seat 2 uses index 6.
                        Vector3 spawnPoint = spm.spawnPoints[i * 4 + cap].transform.position;
                        // Ships load one at a time because every load reports through the single
                        // workingShip field.
                        Coroutine c = StartCoroutine(AirshipGenerator.AsyncFileToShip(cap + shipsPerTeam * i, spawnPoint, i, ai));
                        float t = 0f;

                        while (true)
                        {
                            // Counts fixed steps, so the 30-second limit is in fixed-step time.
                            // After a timeout the load is stopped and the seat records no ship.
                            t += Time.fixedDeltaTime;
                            if (workingShip != null)
                            {
                                break;
                            }
                            if (t > 30f)
                            {
                                if (c != null)
                                    StopCoroutine(c);
                                break;
                            }
                            yield return new WaitForFixedUpdate();
                        }
                        spawnedShips[i][cap] = workingShip;

                        yield return new WaitForSeconds(0.5f);
                        cap++;
                    }
                }
            }

            print("spawning players");
            for (int i = 0; i < 2; i++)
            {
                int cap = 0;
                foreach (GameObject g in teamCaptains[i])
                {
                    
                    // Seats whose ship failed or was skipped have a null entry and are passed
                    // over, crew included.
                    workingShip = spawnedShips[i][cap];
                    if (workingShip != null)
                    {
                        //do captain or AI procedure
                        GameObject gamePlayer;
                        if (g != null && !g.CompareTag("ai"))
                        {
                            try
                            {
                                // A human captain's game object is the first player controller on
                                // their connection; if it is missing, the catch logs how many
                                // controllers exist.
                                gamePlayer = g.GetComponent<NetworkLobbyPlayer>().connectionToClient.playerControllers[0].gameObject;
                                gamePlayer.GetComponent<playerHP>().isCaptain = true;
                                gamePlayer.GetComponent<playercontrol>().RpcMoveToNewShip(gamePlayer, workingShip);
                                RpcSyncInGameAlias(gamePlayer, gamePlayer.GetComponent<playerHP>().alias);
                            }
                            catch
                            {
                                print(g.GetComponent<NetworkLobbyPlayer>().connectionToClient.playerControllers.Count + " player controllers for player");
                            }
                        }
                        //for crews as well
                        foreach (GameObject crew in teamCrews[i][cap])
                        {
                            if (crew != null)
                            {
                                try
                                {
                                    gamePlayer = crew.GetComponent<NetworkLobbyPlayer>().connectionToClient.playerControllers[0].gameObject;
                                    gamePlayer.GetComponent<playercontrol>().RpcMoveToNewShip(gamePlayer, workingShip);
                                    RpcSyncInGameAlias(gamePlayer, gamePlayer.GetComponent<playerHP>().alias);
                                }
                                catch
                                {
                                    print(crew.GetComponent<NetworkLobbyPlayer>().connectionToClient.playerControllers.Count + " player controllers for player");
                                }
                            }
                        }
                        yield return new WaitForSeconds(0.1f);
                    }
                    cap++;
                }
            }

            print("waiting for end");
            // Polls every 0.1 s until no "newNode" objects are left, then marks the match started
            // at time 0 and releases all clients.
            while (true)
            {
                if (GameObject.FindGameObjectsWithTag("newNode").Length == 0)
                {
                    GMData.GMDataScript.matchStarted = true;
                    GMData.GMDataScript.matchTime = 0;
                    RpcReleaseAllPlayers(GMData.GMDataScript.matchTime, GMData.GMDataScript.matchSize);
                    break;
                }
                yield return new WaitForSeconds(0.1f);
            }
        }
    }

    [ClientRpc]
    void RpcReleaseAllPlayers(float mt, int matchSize)
    {
        // Runs on every client, host included, and unlocks the local player.
        playercontrol.localPC.GetComponent<playercontrol>().releaseForDM();

        DMTM.matchBegun = true;
        GMData.GMDataScript.matchTime = mt;
        GMData.GMDataScript.matchSize = matchSize;
        GMData.GMDataScript.matchStarted = true;
        UI_HUDManager.HUDCanvas.RedrawVictoryHUD();
    }
}
