// Scene "multiplayerLobby" (2): the multiplayer menu (DMManager, kept across loads) with its buttons, address field,
// connecting label, seat slots, side menu, chat, main menu panel and the server browser; the team manager; and the
// lobby's network manager tagged "network" with its lobby player prefab. Buttons are wired as the scene would.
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
            g.AddComponent<lobbyPlayerManager>();
        }).GetComponent<NetworkLobbyPlayer>();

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
        dm.toHangarButton = MenuButton("To Hangar", main, dm.toHangar).gameObject;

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
