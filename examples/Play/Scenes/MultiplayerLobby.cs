// Scene "multiplayerLobby" (2): the multiplayer menu (DMManager, kept across loads) with its buttons, address field,
// connecting label, seat slots, side menu, chat, main menu panel and the server browser; the team manager; and the
// lobby's network manager tagged "network" with its lobby player prefab; the seats' buttons and menus, the crew lock,
// the AI captains, the mass bar, the player list and the background ship preview. Buttons are wired as the scene would.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public static partial class Scenes
{
    // The game version: lobby members and listed servers carry it.
    const string Version = "1.0";

    static void MultiplayerLobby()
    {
        // A lobby player's badge in the player list; a right click on it opens the AI, kick or invite menu.
        PlayerBlock block = Host.Prefab("Player Block", g =>
        {
            PlayerBlock b = g.AddComponent<PlayerBlock>();
            b.rt = g.AddComponent<RectTransform>();
            b.nameTagBackground = g.AddComponent<Image>();
            b.nameTag = Label("Name Tag", g.transform);
            b.isYouFlag = Add<Image>("Flag", g.transform);
            CaptainButton cb = g.AddComponent<CaptainButton>();
            cb.id = 3;
            Set(cb, "pb", b);
        }).GetComponent<PlayerBlock>();

        lobbyOverrides net = Add<lobbyOverrides>("network");
        net.tag = "network";
        net.lobbyScene = "multiplayerLobby";
        net.playScene = "deathmatch";
        net.maxPlayers = 64;
        net.lobbyPlayerPrefab = Host.Prefab("Lobby Player", g =>
        {
            g.tag = "Player";
            g.AddComponent<NetworkIdentity>().localPlayerAuthority = true;
            g.AddComponent<LobbyplayerOverrides>();
            g.AddComponent<lobbyPlayerManager>().pb = block;
        }).GetComponent<NetworkLobbyPlayer>();
        // In the play scene each connection's lobby player gives way to a battle player; ships are spawned nodes.
        net.gamePlayerPrefab = PlayerPrefab();
        SpawnPrefabs(net);

        // The menu's Start runs first, then the server browser's (which writes ServerSettings.txt on a first start),
        // then the team manager's (which reads it).
        DMManager dm = Add<DMManager>("Multiplayer Menu");
        Transform menu = dm.transform;

        // The main menu panel, hidden once this machine joins or plays alone.
        Transform main = Add<menus>("Main Menu", menu).transform;
        dm.multiplayerButtons = Obj("Multiplayer Buttons", main);
        Transform mb = dm.multiplayerButtons.transform;
        Button host = MenuButton("Host", mb, null);
        MenuButton("Join", mb, dm.connect2IP);
        MenuButton("Play Solo", mb, dm.localSingle);
        InputField ip = Add<InputField>("IP Field", mb);
        ip.onEndEdit.AddPersistentListener(dm.submitIP);
        dm.ipField = ip.gameObject;
        Toggle pub = Add<Toggle>("Public Host", mb);
        pub.isOn = true;
        InputField servName = Add<InputField>("Server Name", mb);

        // Outside the main panel, so it stays where configureForBattle shows it once the panel is hidden.
        dm.toHangarButton = MenuButton("To Hangar", menu, dm.toHangar).gameObject;
        dm.disconnectButton = MenuButton("Disconnect", menu, dm.disconnect).gameObject;
        dm.matchStartButton = MenuButton("Start Match", menu, dm.launchDM).gameObject;
        Button ready = MenuButton("Ready Up", menu, null);
        ready.targetGraphic = ready.gameObject.AddComponent<Image>();
        Label("Ready Label", ready.transform, "Ready Up");
        dm.readyUpButton = ready.gameObject;
        dm.attemptingConnectionButton = ConnectingLabel(menu);
        foreach (GameObject g in new[] { dm.disconnectButton, dm.matchStartButton, dm.readyUpButton })
            g.SetActive(false);

        // The lobby: team buttons, ships per team, the lobby clock and four seats per team (captain and crew slot).
        Transform lobby = Obj("Lobby UI", menu).transform;
        dm.allUIObjects = lobby.gameObject;
        dm.teamButtons = Obj("Team Buttons", lobby);
        Button[] teams = { MenuButton("Captain Team 1", dm.teamButtons.transform, null), MenuButton("Captain Team 2", dm.teamButtons.transform, null) };
        Button spectate = MenuButton("Spectate", dm.teamButtons.transform, null);
        dm.shipsPerTeamSlider = Add<InputField>("Ships Per Team", lobby);
        dm.shipsPerTeamSlider.text = "4";
        dm.captainSlots = new GameObject[8];
        dm.crewSlots = new GameObject[8];
        GameObject[] seats = new GameObject[8];
        for (int i = 0; i < 8; i++)
        {
            string seat = (i / 4 + 1) + "-" + (i % 4 + 1);
            seats[i] = Obj("Seat " + seat, lobby);
            dm.captainSlots[i] = Slot("Captain " + seat, seats[i].transform, 2, "No Captain");
            dm.crewSlots[i] = Slot("Crew " + seat, seats[i].transform, 3, "0 / 4");
        }

        // The side menu: the server list, settings, and the lobby page shown once connected.
        sideMenuManager side = Add<sideMenuManager>("Side Menu", menu);
        string[] pages = { "Servers", "Settings", "Lobby" };
        side.pages = new GameObject[pages.Length];
        for (int i = 0; i < pages.Length; i++)
        {
            int page = i;
            side.pages[i] = Obj(pages[i], side.transform);
            MenuButton(pages[i] + " Tab", side.transform, () => side.CycleIndex(page));
        }
        side.CycleIndex(0);
        ServerBrowserUI list = Add<ServerBrowserUI>("Server List", side.pages[0].transform);
        list.serverButton = Host.Prefab("Server Button", g =>
        {
            g.AddComponent<Button>();
            Label("Server Label", g.transform);
        }).GetComponent<Button>();

        ChatManager chat = Add<ChatManager>("Chat", menu);
        chat.chatText = Label("Chat Text", chat.transform);
        chat.ipf = Add<InputField>("Chat Input", chat.transform);
        chat.ipf.onEndEdit.AddPersistentListener(chat.SendLine);

        // The server browser lives outside the pages so it keeps polling while another page shows.
        ServerBrowser browser = Add<ServerBrowser>("Server Browser", menu);
        browser.sbUI = list;
        list.browser = browser;
        browser.serverHosterIP = Settings.listHost;
        browser.servers = new ServerBrowser.AllServers();
        Set(browser, "serverNameField", servName);
        dm.serverBrowser = browser;
        host.onClick.AddPersistentListener(browser.RegisterServerToList);
        pub.onValueChanged.AddPersistentListener(browser.TogglePublicHost);
        servName.onEndEdit.AddPersistentListener(browser.SetServerName);
        MenuButton("Refresh", side.pages[0].transform, browser.RetreiveServerList);

        DMTeamManager dmtm = Obj("Team Manager", null, typeof(NetworkIdentity)).AddComponent<DMTeamManager>();
        dmtm.version = Version;
        dmtm.serverInfo = new ServerInfo();
        dmtm.shipsPerTeam = 4;
        dmtm.timerDisplay = Label("Lobby Timer", lobby);
        dmtm.t1containers = seats[..4];
        dmtm.t2containers = seats[4..];
        Set(dm, "dmtm", dmtm);
        dm.teamManager = dmtm.gameObject;
        teams[0].onClick.AddPersistentListener(() => dmtm.SmartRegisterPlayerAsCaptain(0));
        teams[1].onClick.AddPersistentListener(() => dmtm.SmartRegisterPlayerAsCaptain(1));
        spectate.onClick.AddPersistentListener(dmtm.Spectate);
        ready.onClick.AddPersistentListener(dmtm.readyUp);
        dm.shipsPerTeamSlider.onEndEdit.AddPersistentListener(dmtm.SetShipsPerTeam);

        // Seat buttons (positionID: hundreds digit the team, tens digit the seat; on this dedicated server they
        // toggle AI captains), each with the seat menu on a right click; the crew lock, the AI buttons.
        PopupMenu seatOptions = Popup("Seat Options", lobby);
        for (int i = 0; i < 8; i++)
        {
            int id = i / 4 * 100 + i % 4 * 10;
            SeatButton(dm.captainSlots[i], 0, seatOptions).onClick.AddPersistentListener(() => dmtm.registerPlayerAsCaptain(id));
            SeatButton(dm.crewSlots[i], 1, seatOptions).onClick.AddPersistentListener(() => dmtm.registerPlayerAsCrew(id));
        }
        dmtm.lockToggle = Add<Toggle>("Lock Crew", dm.teamButtons.transform);
        dmtm.lockToggle.onValueChanged.AddPersistentListener(dmtm.PlayerLockSlot);
        MenuButton("Add AI Team 1", dm.teamButtons.transform, () => dmtm.AddAI(0));
        MenuButton("Add AI Team 2", dm.teamButtons.transform, () => dmtm.AddAI(1));

        // The team mass bar, the player list, the colours of seats and ready flags, the parts ships are checked
        // against, and the AI captain with the built-in ships.
        Set(dmtm, "massBalance", Add<RectTransform>("Mass Balance", lobby));
        Set(dmtm, "t1MassText", Label("Team 1 Mass", lobby, "0K"));
        Set(dmtm, "t2MassText", Label("Team 2 Mass", lobby, "0K"));
        Obj("Player List", lobby).tag = "focuser";
        Color[] seatColours = new Color[8];
        for (int i = 0; i < 8; i++)
            seatColours[i] = new Color(i / 4, 0.2f * (i % 4), 1 - i / 4);
        Set(dmtm, "teamCaptainColor", seatColours);
        Set(dmtm, "gold", new Color(1, 0.84f, 0));
        dmtm.readyColor = Color.green;
        dmtm.unreadyColor = Color.white;
        Add<buildPrefabs>("Build Prefabs").prefabs = PartPrefabs();
        GMData gmd = Host.Prefab("Game Data", g => g.AddComponent<GMData>().aiShips = AiShips()).GetComponent<GMData>();
        dmtm.AIPlayer = Host.Prefab("AI Player", g =>
        {
            g.tag = "ai";
            g.AddComponent<NetworkIdentity>();
            AILobbyPlayer ai = g.AddComponent<AILobbyPlayer>();
            ai.gmdPrefab = gmd;
            ai.pb = block;
        });

        // The menus a right click opens; each button acts on the menu's seat and closes it.
        PopupMenu aiOptions = Popup("AI Options", lobby);
        string[] ships = { "Dune", "Undertow", "Exam", "Short" };
        for (int i = 0; i < ships.Length; i++)
        {
            int ship = i;
            MenuButton(ships[i], aiOptions.transform, () => aiOptions.ChangeAIShip(ship)).onClick.AddPersistentListener(() => aiOptions.gameObject.SetActive(false));
        }
        MenuButton("Remove AI", aiOptions.transform, () => dmtm.emptyAISlot(aiOptions)).onClick.AddPersistentListener(() => aiOptions.gameObject.SetActive(false));
        dmtm.AIOptions = aiOptions.gameObject;
        dmtm.kickPlayerOptions = Popup("Kick Options", lobby).gameObject;
        dmtm.invitePlayerOptions = Popup("Invite Options", lobby).gameObject;
        UIAudiomanager sounds = Add<UIAudiomanager>("UI Audio");
        sounds.mouseover = sounds.gameObject.AddComponent<AudioSource>();
        sounds.click = sounds.gameObject.AddComponent<AudioSource>();

        // The local ship (or the captain's) turning behind the lobby, under the camera the wheel zooms.
        BackgroundManager background = Add<BackgroundManager>("Background");
        background.shipLocation = Obj("Ship Location", background.transform).transform;
        background.spinSpeed = 20;
        Add<Camera>("Main Camera").tag = "MainCamera";
        dmtm.brManager = background;
    }

    // A hidden context menu.
    static PopupMenu Popup(string name, Transform parent)
    {
        PopupMenu p = Add<PopupMenu>(name, parent);
        p.gameObject.SetActive(false);
        return p;
    }

    // A seat slot's button, opening menu (with the slot's id) on a right click.
    static Button SeatButton(GameObject slot, int id, PopupMenu menu)
    {
        CaptainButton cb = slot.AddComponent<CaptainButton>();
        cb.id = id;
        cb.mouseOverOptions = menu.gameObject;
        return slot.AddComponent<Button>();
    }

    // A button wired to onClick (when given) as a persistent listener, as the scene would wire it.
    static Button MenuButton(string name, Transform parent, UnityAction onClick)
    {
        Button b = Add<Button>(name, parent);
        if (onClick != null)
            b.onClick.AddPersistentListener(onClick);
        return b;
    }

    // The hidden "Connecting" indicator the menus animate: its label is the Text of the third child.
    static GameObject ConnectingLabel(Transform parent)
    {
        GameObject c = Obj("Connecting", parent);
        Obj("Spinner", c.transform);
        Obj("Frame", c.transform);
        Label("Connecting Label", c.transform, "Connecting");
        c.SetActive(false);
        return c;
    }

    // A seat slot whose label is the Text at child index label, where the team manager writes it.
    static GameObject Slot(string name, Transform parent, int label, string text)
    {
        GameObject s = Obj(name, parent);
        for (int i = 0; i < label; i++)
            Obj(name + " Part " + i, s.transform);
        Label(name + " Label", s.transform, text);
        return s;
    }
}
