/*
 * Drives the multiplayer main menu: hosting, joining by address, playing alone, and leaving to the
 * lobby or hangar. Each start path launches a network role, registers message handlers and starts
 * whenConnectedDone. That coroutine polls until the role is up, then runs the matching begin
 * method to swap menu buttons, or gives up after 100 polls. One instance survives scene loads
 * through the static mainMenu. Leaving tears down the network manager, the team manager and this
 * object before a scene loads. The last address and the public-host choice persist in PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DMManager : NetworkBehaviour {
    public GameObject teamManager;
    public ServerBrowser serverBrowser;
    public string IPTarget;
    /// <summary>
    /// Holds the client returned by StartClient or StartHost. connect2IP registers its message
    /// handlers on it.
    /// </summary>
    public static NetworkClient thisClient;
    public GameObject allUIObjects, multiplayerButtons, disconnectButton, attemptingConnectionButton, ipField, teamButtons, matchStartButton, toHangarButton, readyUpButton;
    public InputField shipsPerTeamSlider;
    /// <summary>
    /// Static instance, assigned in Start, that other scripts use to reach the menu.
    /// </summary>
    public static DMManager mainMenu;

    [SerializeField]
    DMTeamManager dmtm;

    public GameObject[] captainSlots;
    public GameObject[] crewSlots;
    public RectTransform mismatchedVersionPopup;
    public bool publicServer;
    /// <summary>
    /// If an earlier instance already exists, this copy destroys itself, so the one that survived
    /// scene loads stays in charge.
    /// </summary>
    void Awake() {
        gameObject.SetActive(true);
        if (mainMenu != null) {
            Destroy(gameObject);
        }
    }
    /// <summary>
    /// Publishes this object and the serialized team manager as the shared static instances and
    /// restores the last address. When reHost is set by waitToResetLobby, it re-registers the
    /// server listing using the stored public-host choice, which defaults to public.
    /// </summary>
    void Start() {
        mainMenu = this;
        DMTeamManager.DMTM = dmtm;
        ipField.GetComponent<InputField>().text = PlayerPrefs.GetString("lastIP", string.Empty);
        IPTarget = PlayerPrefs.GetString("lastIP", string.Empty);
        DontDestroyOnLoad(gameObject);
        if(hostReset.reHost) {
            serverBrowser.TogglePublicHost(PlayerPrefs.GetInt("public host", 1) == 1);
            serverBrowser.RegisterServerToList();
        }
    }
    /// <summary>
    /// Only stores the address; connect2IP reads it.
    /// </summary>
    public void submitIP(string IP) {
        IPTarget = IP;

    }
    /// <summary>
    /// Shuts down existing clients first, so the active check normally passes. The polling
    /// coroutine starts before StartClient, so the connecting indicator appears at once. lobbyScene
    /// is cleared here, whereas host sets it to the current scene.
    /// </summary>
    public void connect2IP() {
        NetworkClient.ShutdownAll();
        if (!NetworkClient.active) {
            PlayerPrefs.SetString("lastIP", IPTarget);
            NetworkManager.singleton.networkAddress = IPTarget;
            StartCoroutine("whenConnectedDone", "client");

            thisClient = NetworkManager.singleton.StartClient();
            NetworkManager.singleton.GetComponent<NetworkLobbyManager>().lobbyScene = string.Empty;
            // Uses the same message ids the server registers in host, plus 109 for rejection,
            // which is registered only here.
            thisClient.RegisterHandler(101, syncPos.OnShipPositionMsgServ2Client);
            thisClient.RegisterHandler(102, syncPos.OnShipPositionMsgClient2Serv);
            thisClient.RegisterHandler(106, syncRot.OnShipRotationMsgServ2Client);
            thisClient.RegisterHandler(107, syncRot.OnShipRotationMsgClient2Serv);
            thisClient.RegisterHandler(103, DMTeamManager.OnRequestLobbyState);
            thisClient.RegisterHandler(104, DMTeamManager.OnReceiveLobbyState);
            thisClient.RegisterHandler(108, DMTeamManager.OnReceiveLobbySize);
            thisClient.RegisterHandler(109, OnRejectReason);
            thisClient.RegisterHandler(110, commands.OnReceivePlayerPosFromServer);
        }
    }
    /// <summary>
    /// Reads the reason code and logs it, with a dedicated message for 0, then stops the client
    /// whatever the code.
    /// </summary>
    public static void OnRejectReason(NetworkMessage netMsg) {
        var msg = netMsg.ReadMessage<RejectPlayer>();
        print("rejected");
        switch (msg.Reason) {
            case 0:
                //mismatched versions
                print("disconnected due to mismatched version");
                break;
            default:
                break;
        }
        NetworkManager.singleton.StopClient();
    }
    
    /// <summary>
    /// Sent on the wire as a single packed unsigned integer, so Serialize and Deserialize must stay
    /// symmetric.
    /// </summary>
    public class RejectPlayer : MessageBase {
        public int Reason;
        public override void Serialize(NetworkWriter writer) {
            writer.WritePackedUInt32((uint)Reason);
        }

        public override void Deserialize(NetworkReader reader) {
            Reason = (int)reader.ReadPackedUInt32();
        }
    }
    /// <summary>
    /// Runs once the client is connected. It hides the main menu if one exists, moves the side menu
    /// to index 2 and swaps in the in-lobby buttons.
    /// </summary>
    void beginClient() {
        if (menus.mainMenu != null) {
            menus.mainMenu.SetActive(false);
        }
        sideMenuManager.smm.CycleIndex(2);
        toggleMultiplayerOptions();
    }
    /// <summary>
    /// Starts a host for solo play only when no network is active.
    /// </summary>
    public void localSingle() {
        if (!NetworkManager.singleton.isNetworkActive) {
            StartCoroutine("whenConnectedDone", "single");
            thisClient = NetworkManager.singleton.StartHost();
        }
    }
    /// <summary>
    /// Limits the game to one connection and locks and hides the cursor for play.
    /// </summary>
    void beginSingle() {
        NetworkManager.singleton.maxConnections = 1;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        menus.mainMenu.SetActive(false);
        toggleMultiplayerOptions();
    }
    /// <summary>
    /// With public hosting, re-registers the listing and hands off to the team manager's
    /// StartAnyway coroutine instead of changing scene here. Otherwise the server switches to the
    /// lobby manager's play scene and this menu is deactivated.
    /// </summary>
    public void launchDM() {
        if (serverBrowser.hostPublic) {
            serverBrowser.ig = true;
            serverBrowser.RegisterServerToList();
            DMTeamManager.DMTM.skipAnyway = false;
            DMTeamManager.DMTM.StartCoroutine(DMTeamManager.DMTM.StartAnyway());
        }
        else {
            NetworkManager.singleton.GetComponent<NetworkManager>().ServerChangeScene(NetworkManager.singleton.GetComponent<NetworkLobbyManager>().playScene);
            gameObject.SetActive(false);
        }
    }
    public void refreshLobby() {
        // Reactivates this object first, since Unity cannot start a coroutine on an inactive
        // object and launchDM may have deactivated it.
        gameObject.SetActive(true);
        StartCoroutine(waitToResetLobby());
    }
    /// <summary>
    /// After 5 seconds, tears down the network and reloads the lobby scene. reHost is set in the
    /// same frame, before the new scene's menu runs Start, because LoadScene finishes on a later
    /// frame.
    /// </summary>
    IEnumerator waitToResetLobby() {
        yield return new WaitForSeconds(5);
        disconnect();
        Destroy(DMTeamManager.DMTM);
        SceneManager.LoadScene("multiplayerLobby");
        hostReset.reHost = true;
        Destroy(gameObject);
    }
	/// <summary>
	/// Saves the public-host choice for later rehosting. If no server is running, it sets
	/// lobbyScene to the current scene and starts a server, not a host, along with its message
	/// handlers.
	/// </summary>
	public void host() {
        if (serverBrowser.hostPublic) {
            PlayerPrefs.SetInt("public host", 1);
        }
        else {
            PlayerPrefs.SetInt("public host", 0);
        }
        if (!NetworkServer.active) {
            StartCoroutine("whenConnectedDone", "host");
            NetworkManager.singleton.GetComponent<NetworkLobbyManager>().lobbyScene = SceneManager.GetActiveScene().name;
            NetworkManager.singleton.StartServer();
            NetworkServer.RegisterHandler(101, syncPos.OnShipPositionMsgServ2Client);
            NetworkServer.RegisterHandler(102, syncPos.OnShipPositionMsgClient2Serv);
            NetworkServer.RegisterHandler(106, syncRot.OnShipRotationMsgServ2Client);
            NetworkServer.RegisterHandler(107, syncRot.OnShipRotationMsgClient2Serv);
            
            NetworkServer.RegisterHandler(103, DMTeamManager.OnRequestLobbyState);
            NetworkServer.RegisterHandler(104, DMTeamManager.OnReceiveLobbyState);
            NetworkServer.RegisterHandler(108, DMTeamManager.OnReceiveLobbySize);
            NetworkServer.RegisterHandler(110, commands.OnReceivePlayerPosFromServer);
        }
	}
    /// <summary>
    /// Raises the connection limit to 64 for hosted games.
    /// </summary>
    void beginHost() {
        NetworkManager.singleton.maxConnections =64;
        sideMenuManager.smm.CycleIndex(2);
        toggleMultiplayerOptions();
    }
    /// <summary>
    /// Polls every 0.1 seconds, and timeout counts the polls, so it gives up after about 10
    /// seconds. Host waits for NetworkServer.active, client waits for IsClientConnected, and single
    /// goes ahead as soon as the network is active. Either way the connecting indicator is hidden
    /// and its dot animation stopped. On timeout it also returns the side menu to index 0. A client
    /// additionally gets a red chat error and is stopped.
    /// </summary>
    IEnumerator whenConnectedDone(string gameType) {
        StartCoroutine("connectingStatus");
        int timeout = 0;
        while (true) {
            timeout++;
            // While the network is inactive and polls remain, neither branch runs and the loop
            // just waits for the next poll.
            if (NetworkManager.singleton.isNetworkActive && timeout <= 100) {
                switch (gameType) {
                    case "host":
                        if (NetworkServer.active) {
                            beginHost();
                            attemptingConnectionButton.SetActive(false);
                            StopCoroutine("connectingStatus");
                            yield break;
                        }
                        break;
                    case "single":
                        beginSingle();
                        attemptingConnectionButton.SetActive(false);
                        StopCoroutine("connectingStatus");
                        yield break;
                    case "client":
                        if (NetworkManager.singleton.IsClientConnected()) {
                            beginClient();
                            attemptingConnectionButton.SetActive(false);
                            StopCoroutine("connectingStatus");
                            yield break;
                        }
                        break;
                }
            }
            else if(timeout > 100) {
                attemptingConnectionButton.SetActive(false);
                StopCoroutine("connectingStatus");
                sideMenuManager.smm.CycleIndex(0);
                switch (gameType) {
                    case "client":
                        ChatManager.chatManager.AddMessage("Could not connect to server: may be offline or on an unconfigured network", null, Color.red, FontStyle.Italic);
                        NetworkManager.singleton.StopClient();
                        break;
                    default:
                        break;
                }
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }
    }
    /// <summary>
    /// Cycles the label through zero to three trailing dots every half second: Connecting,
    /// Connecting., Connecting.., Connecting..., then back to Connecting. The label is the Text on
    /// the button's third child.
    /// </summary>
    IEnumerator connectingStatus() {
        attemptingConnectionButton.SetActive(true);
        string tickTock = "Connecting";
        attemptingConnectionButton.transform.GetChild(2).GetComponent<Text>().text = tickTock;
        while (true) {
            switch (tickTock) {
                case "Connecting":
                    tickTock = "Connecting.";
                    break;
                case "Connecting.":
                    tickTock = "Connecting..";
                    break;
                case "Connecting..":
                    tickTock = "Connecting...";
                    break;
                case "Connecting...":
                    tickTock = "Connecting";
                    break;
                default:
                    break;
            }
            attemptingConnectionButton.transform.GetChild(2).GetComponent<Text>().text = tickTock;
            yield return new WaitForSeconds(0.5f);
        }
    }
    /// <summary>
    /// Disconnect, plus either start-match on a server or ready-up on a client, take the current
    /// visibility of multiplayerButtons. multiplayerButtons is then inverted, which swaps the
    /// pre-connection buttons for the in-lobby ones.
    /// </summary>
    void toggleMultiplayerOptions() {
        disconnectButton.SetActive(multiplayerButtons.activeSelf);
        if (NetworkServer.active) {
            matchStartButton.SetActive(multiplayerButtons.activeSelf);
        }
        else {
            readyUpButton.SetActive(multiplayerButtons.activeSelf);
        }
        multiplayerButtons.SetActive(!multiplayerButtons.activeSelf);
    }
    /// <summary>
    /// Delegates entirely to unloadLobbyScene.
    /// </summary>
    public void disconnect() {
        unloadLobbyScene();
    }
    public void ClientStopHandler() {
        switch (SceneManager.GetActiveScene().buildIndex) {
            case 2:
                break;
            case 3:
                break;
        }
    }
    public void ServerStopHandler() {
        switch (SceneManager.GetActiveScene().buildIndex) {
            case 2:
                break;
            case 3:
                break;
        }
    }
    /// <summary>
    /// Stops networking and destroys the local player's ship and objects, the object tagged network
    /// and the team manager, then loads scene 0. reHost is cleared so a later menu Start does not
    /// re-register a server. This object is kept across the load only long enough for loadLastShip
    /// to run, and it destroys itself afterwards.
    /// </summary>
    public void toHangar() {
        NetworkManager.singleton.StopHost();
        if (localPlayer.localBottle != null &&
                localPlayer.localBottle.GetComponent<localPlayer>().savedAirship != null &&
                localPlayer.localBottle.GetComponent<localPlayer>().savedAirship.shipNode != null) {
            Destroy(localPlayer.localBottle.GetComponent<localPlayer>().savedAirship.shipNode);
            Destroy(localPlayer.localBottle);
        }
        else if (localPlayer.localBottle != null) {
            Destroy(localPlayer.localBottle);
        }
        hostReset.reHost = false;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        NetworkManager.Shutdown();
        NetworkManager.Shutdown();
        if (GameObject.FindGameObjectWithTag("network") != null) {
            GameObject.FindGameObjectWithTag("network").GetComponent<NetworkLobbyManager>().dontDestroyOnLoad = false;
            Destroy(GameObject.FindGameObjectWithTag("network"));
        }
        if (localPlayer.localBottle != null) {
            if (localPlayer.localBottle.savedAirship != null) {
                Destroy(localPlayer.localBottle.savedAirship.shipNode);
            }
            Destroy(localPlayer.localBottle.gameObject);
        }
        if (DMTeamManager.DMTM != null) {
            Destroy(DMTeamManager.DMTM.gameObject);
        }
        SceneManager.LoadScene(0);
        DontDestroyOnLoad(gameObject);
        StartCoroutine(loadLastShip());
    }
    /// <summary>
    /// Runs the same network teardown as toHangar but leaves the player's objects alone, then
    /// reloads multiplayerLobby by build index. This menu is destroyed so the reloaded scene
    /// supplies a fresh one.
    /// </summary>
    public void unloadLobbyScene() {
        print("unloading scene");
        NetworkManager.singleton.StopHost();
        NetworkManager.Shutdown();
        NetworkManager.Shutdown();
        if (DMTeamManager.DMTM != null) {
            Destroy(DMTeamManager.DMTM.gameObject);
        }
        GameObject network = GameObject.FindGameObjectWithTag("network");
        if (network != null) {
            network.GetComponent<NetworkLobbyManager>().dontDestroyOnLoad = false;
            Destroy(network);
        }
        Destroy(gameObject);
        SceneManager.LoadScene(SceneManager.GetSceneByName("multiplayerLobby").buildIndex);
    }
    /// <summary>
    /// Switches the menu to its in-battle state: lobby controls and the UI root are hidden and the
    /// hangar button is enabled.
    /// </summary>
    public void configureForBattle() {
        teamButtons.SetActive(false);
        disconnectButton.SetActive(false);
        multiplayerButtons.SetActive(false);
        toHangarButton.SetActive(true);
        readyUpButton.SetActive(false);
        allUIObjects.SetActive(false);
    }
    /// <summary>
    /// Waits one frame so scene 0 has loaded and garage.garageObj is reachable. It then shows the
    /// last ship's name in the dropdown caption, loads it with hardLoad(false), and selects the
    /// option whose text matches; if none matches, the dropdown value is left unchanged. This menu
    /// is destroyed when done.
    /// </summary>
    IEnumerator loadLastShip() {
        yield return true;
        garage.garageObj.GetComponent<garage>().nameLoader.GetComponent<Dropdown>().captionText.text = PlayerPrefs.GetString("lastShip");
        garage.garageObj.GetComponent<garage>().hardLoad(false);
        int i = 0;
        foreach (Dropdown.OptionData s in garage.garageObj.GetComponent<garage>().nameLoader.GetComponent<Dropdown>().options) {
            
            if (s.text == PlayerPrefs.GetString("lastShip")) {
                garage.garageObj.GetComponent<garage>().nameLoader.GetComponent<Dropdown>().value = i;
                garage.garageObj.GetComponent<garage>().nameLoader.GetComponent<Dropdown>().captionText.text = 
                    PlayerPrefs.GetString("lastShip");
                break;
            }
            i++;
        }
        Destroy(gameObject);
    }
}
