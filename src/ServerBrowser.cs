/*
 * Runs a small server directory over the low-level UNet transport, in a role chosen by which entry
 * method is called. A list host (StartBrowserHost) listens on port 8888 and sends each new
 * connection a handshake, the list size and the list in chunks of ten. A browser
 * (RetreiveServerList) connects, rebuilds the list from those chunks, then disconnects. A game
 * server (RegisterServerToList) connects, answers the handshake with its own entry, and a second
 * later starts hosting. Each message is a 1024-byte buffer whose last byte holds its kind, which
 * Update's switch reads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
public class ServerBrowser : MonoBehaviour
{
    /// <summary>
    /// Optional text object; when it is set, the name of each registered server is appended to its
    /// Text component.
    /// </summary>
    public GameObject nameList;
    private Text nameListText;

    /// <summary>
    /// Parallel arrays indexed by slot, holding IP, display name and seconds since last heard. Add
    /// treats a slot whose IP is null or empty as free, and len counts free slots too.
    /// </summary>
    [System.Serializable]
    public class AllServers
    {
        public string[] IPs;
        public string[] names;
        /// <summary>
        /// Ageing counters in seconds; Update blanks a slot once its counter passes 1560.
        /// </summary>
        public float[] timers;
    public AllServers(int size)
        {
            IPs = new string[size];
            names = new string[size];
            timers = new float[size];
        }
        /// <summary>
        /// Empty arrays, so len is 0 instead of failing on a null array.
        /// </summary>
        public AllServers()
        {

            IPs = new string[0];
            names = new string[0];
            timers = new float[0];
    }
        /// <summary>
        /// One-entry record used for a registration message; only IPs and names are filled, because
        /// the list host reads just the first IP and name.
        /// </summary>
        public AllServers(string IP, string name)
        {
            IPs = new string[1];
            IPs[0] = IP;
            names = new string[1];
            names[0] = name;
        }
        /// <summary>
        /// Slot count, free slots included; it follows IPs, so the three arrays must stay the same
        /// length.
        /// </summary>
        public int len
        {
            get
            {
                return IPs.Length;
            }
        }

        /// <summary>
        /// Copies count consecutive slots starting at index into a new record; SendServerList asks
        /// for windows of ten at indexes 0, 10, 20 and so on.
        /// </summary>
        public AllServers GetSubset(int index, int count)
        {
            if (len - index - count < 0)
            {
                count = Mathf.Clamp(count, 0, index + count - len);
            }
            AllServers result = new AllServers(count);
            for (int i = 0; i < count; i++)
            {
                result.names[i] = names[index + i];
                result.IPs[i] = IPs[index + i];
                result.timers[i] = timers[index + i];
            }
            return result;
        }

        public void CreateDummy(int size)
        {
            IPs = new string[size];
            names = new string[size];
            timers = new float[size];
            for (int i = 0; i < size; i++)
            {
                names[i] = "nejqwEjnrve";
                IPs[i] = Random.Range(0, 60000).ToString();
            }
        }
        /// <summary>
        /// Inserts or refreshes an entry keyed by IP. A known IP gets its name replaced and its
        /// timer reset. Otherwise the first slot with a null or empty IP is reused. Only when no
        /// slot is free do the arrays grow by ten: a full list of 10 becomes 20, with the new entry
        /// at slot 10 and slots 11 to 19 free.
        /// </summary>
        public void Add(string ip, string name)
        {
            for (int i = 0; i < len; i++)
            {
                if (IPs[i] == ip)
                {
                    timers[i] = 0;
                    names[i] = name;
                    return;
                }
            }
            for (int i = 0; i < len; i++)
            {
                if (IPs[i] == string.Empty || IPs[i] == null)
                {
                    IPs[i] = ip;
                    names[i] = name;
                    timers[i] = 0;
                    return;
                }
            }
            string[] newIps = new string[len + 10];
            string[] newNames = new string[len + 10];
            float[] newTimers = new float[len + 10];
            IPs.CopyTo(newIps, 0);
            names.CopyTo(newNames, 0);
            timers.CopyTo(newTimers, 0);
            newIps[len] = ip;
            newNames[len] = name;
            newTimers[len] = 0f;
            IPs = newIps;
            names = newNames;
            timers = newTimers;
        }
    }

    /// <summary>
    /// Lets BinaryFormatter bind only AllServers, int and string from network bytes; any other type
    /// name throws SerializationException, which escapes the receiving handler.
    /// </summary>
    sealed class ServerListBinder : SerializationBinder
    {
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(AllServers).FullName) return typeof(AllServers);
            if (typeName == typeof(int).FullName) return typeof(int);
            if (typeName == typeof(string).FullName) return typeof(string);
            throw new SerializationException("Unexpected type in server list data: " + typeName);
        }
    }

    public ServerBrowserUI sbUI;
    public bool autoHost;
    /// <summary>
    /// Address of the list host that browsers and registering servers connect to on port 8888.
    /// </summary>
    public string serverHosterIP;
    /// <summary>
    /// Sent in registrations, but the list host replaces it with the address it sees on the
    /// connection.
    /// </summary>
    public string myIP;
    public string myServName;

    /// <summary>
    /// True only on the list host; it decides whether a new connection gets the list and whether a
    /// disconnect stops polling.
    /// </summary>
    bool server;
    /// <summary>
    /// Gates Update's polling and stops StartBrowserHost from initialising twice.
    /// </summary>
    bool started;
    int myConnectionId;
    int hostId;
    /// <summary>
    /// Set to "register" by RegisterServerToList; a handshake then triggers a registration, and
    /// incoming list chunks are ignored.
    /// </summary>
    string intention;
    /// <summary>
    /// Expected entry count from the size message; ReceiveServerData finishes once
    /// listPartsReceived reaches it.
    /// </summary>
    int listSize;
    int listPartsReceived;
    /// <summary>
    /// Tag bytes written at buffer[1023]; Update's switch reads 1 as a list chunk, 2 as a
    /// registration and 3 as the handshake.
    /// </summary>
    int listComponent = 1, registration = 2, handshake = 3;
    /// <summary>
    /// Never assigned, so it stays 0, which Update reads as the list-size message.
    /// </summary>
    int startListSend;
    public bool hostPublic = true;
    int myReiliableChannelId;
    [SerializeField]
    InputField serverNameField;

    public AllServers servers;
    /// <summary>
    /// In-game flag: a registration sent while it is set is labelled as in game, and delayStart
    /// then changes the networked scene instead of calling host.
    /// </summary>
    public bool ig;

    /// <summary>
    /// Seconds since the last list request; Update re-requests once it exceeds refreshTime, which
    /// defaults to 30.
    /// </summary>
    float refreshTimer = 0;
    [SerializeField]
    float refreshTime = 30;

    /// <summary>
    /// Shuts the transport down first so each role starts from a fresh Init. Loads the server name
    /// from the settings file or writes a default, then becomes the list host if autoHost is set,
    /// or fetches the list when the active scene has build index 2.
    /// </summary>
    void Start()
    {
        NetworkTransport.Shutdown();
        string path = Application.persistentDataPath + "/ServerSettings.txt";
        if (File.Exists(path))
        {
            string fileText = File.ReadAllText(Application.persistentDataPath + "/ServerSettings.txt");
            ServerInfo servInfo = JsonUtility.FromJson<ServerInfo>(fileText);
            myServName = servInfo.name;
            if (serverNameField != null)
                serverNameField.text = servInfo.name;
        }
        else
        {
            WriteNewConfig("New Airmen Server");
        }
        if (autoHost)
        {
            StartBrowserHost();
        }
        else if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == 2)
        {
            RetreiveServerList();
        }

        if(nameList != null)
        {
            nameListText = nameList.GetComponent<Text>();
        }
    }

    /// <summary>
    /// Creates the settings file with name n if it is missing. Otherwise it reads the file,
    /// replaces only the name and rewrites it, so moderators, bans and admins already stored are
    /// kept. myServName follows n in both cases.
    /// </summary>
    void WriteNewConfig(string n = "New Airmen Server")
    {
        string path = Application.persistentDataPath + "/ServerSettings.txt";

        if (!File.Exists(path))
        {
            ServerInfo info = new ServerInfo();
            info.name = n;
            string Infojson = JsonUtility.ToJson(info, true);

            File.Create(Application.persistentDataPath + "/ServerSettings.txt").Close();
            File.WriteAllText(Application.persistentDataPath + "/ServerSettings.txt", Infojson);
            myServName = info.name;
        }
        else
        {
            string fileText = File.ReadAllText(Application.persistentDataPath + "/ServerSettings.txt");
            ServerInfo servInfo = JsonUtility.FromJson<ServerInfo>(fileText);
            servInfo.name = n;
            myServName = servInfo.name;
            fileText = JsonUtility.ToJson(servInfo, true);
            File.WriteAllText(Application.persistentDataPath + "/ServerSettings.txt", fileText);
        }
    }

    public void TogglePublicHost(bool state)
    {
        hostPublic = state;
    }

    /// <summary>
    /// Starts the list host with one reliable channel and up to 10 connections, bound to port 8888,
    /// with ten free slots. The started check makes a second call do nothing.
    /// </summary>
    public void StartBrowserHost()
    {
        if (!started)
        {
            NetworkTransport.Init();

            ConnectionConfig config = new ConnectionConfig();
            myReiliableChannelId = config.AddChannel(QosType.Reliable);

            HostTopology topology = new HostTopology(config, 10);

            hostId = NetworkTransport.AddHost(topology, 8888);

            started = true;
            server = true;

            servers = new AllServers(10);
        }
    }

    /// <summary>
    /// Starts a browser request: a host on a system-chosen port connects to the list host, and the
    /// counters are reset so ReceiveServerData rebuilds from slot 0. The result arrives later
    /// through Update.
    /// </summary>
    public void RetreiveServerList()
    {
        refreshTimer = 0;
        NetworkTransport.Init();

        ConnectionConfig config = new ConnectionConfig();
        myReiliableChannelId = config.AddChannel(QosType.Reliable);

        HostTopology topology = new HostTopology(config, 10);

        hostId = NetworkTransport.AddHost(topology);

        byte error;
        myConnectionId = NetworkTransport.Connect(hostId, serverHosterIP, 8888, 0, out error);
        started = true;

        listPartsReceived = 0;
        listSize = 0;
    }

    /// <summary>
    /// A public server connects to the list host with intention set to register; its entry is sent
    /// only after the host's handshake arrives. A private server skips the list and hosts at once.
    /// The choice is saved under the "public host" preference.
    /// </summary>
    public void RegisterServerToList()
    {
        if (hostPublic)
        {
            PlayerPrefs.SetInt("public host", 1);

            intention = "register";
            NetworkTransport.Init();

            ConnectionConfig config = new ConnectionConfig();
            myReiliableChannelId = config.AddChannel(QosType.Reliable);

            HostTopology topology = new HostTopology(config, 10);

            hostId = NetworkTransport.AddHost(topology);

            byte error;
            myConnectionId = NetworkTransport.Connect(hostId, serverHosterIP, 8888, 0, out error);
            started = true;
        }
        else
        {
            PlayerPrefs.SetInt("public host", 0);
            DMManager.mainMenu.GetComponent<DMManager>().host();
        }
    }



    /// <summary>
    /// Serialises this server's one-entry record and tags the message as a registration. The name
    /// gets the in-game suffix when ig is set, then a slash and the game version, so an entry reads
    /// name (In Game)/version.
    /// </summary>
    void SendServerToBroswer(int browserID)
    {
        byte[] buffer = new byte[1024];
        // The stream ends at 1023 bytes, so serialised data can never overwrite the tag byte; data
        // that does not fit makes Serialize throw.
        Stream memStream = new MemoryStream(buffer, 0, 1023);
        BinaryFormatter binForm = new BinaryFormatter();
        AllServers api = new AllServers(myIP, myServName);
        if (ig)
            api.names[0] += " (In Game)";
        api.names[0] += "/" + DMTeamManager.DMTM.version;
        binForm.Serialize(memStream, api);

        int length = 1024;

        buffer[1023] = (byte)registration;

        byte error;
        NetworkTransport.Send(hostId, browserID, myReiliableChannelId, buffer, length, out error);
        // The connection stays open for one more second before delayStart disconnects it.
        StartCoroutine(delayStart());
    }

    /// <summary>
    /// After a second, stops polling and disconnects from the list host. It then either starts
    /// hosting through the main menu or, when in game, clears ig, changes the networked scene to
    /// the lobby's play scene and hides the menu.
    /// </summary>
    IEnumerator delayStart()
    {
        yield return new WaitForSeconds(1.0f);
        started = false;
        byte error;
        NetworkTransport.Disconnect(hostId, myConnectionId, out error);
        
        if (!ig)
        {
            DMManager.mainMenu.GetComponent<DMManager>().host();
        }
        else
        {
            ig = false;
            NetworkLobbyManager.singleton.GetComponent<NetworkManager>().ServerChangeScene(NetworkLobbyManager.singleton.GetComponent<NetworkLobbyManager>().playScene);
            DMManager.mainMenu.gameObject.SetActive(false);
        }
    }


    // Update is called once per frame
    void Update()
    {
        if (started)
        {
            int recConnectionId;
            int recChannelId;
            int recHostId;
            byte[] buffer = new byte[1024];
            int length = 1024;
            int recievedSize;
            byte error;
            // Receive returns one event per call, so at most one message is handled each frame.
            switch (NetworkTransport.Receive(out recHostId, out recConnectionId, out recChannelId, buffer, length, out recievedSize, out error))
            {
                case NetworkEventType.Nothing:
                    break;
                // On the list host every new connection gets the handshake, then the size, then
                // the chunks.
                case NetworkEventType.ConnectEvent:
                    if (server)
                    {
                        SendServerHandshake(recConnectionId);
                        SendServerList(recConnectionId);
                    }
                    break;
                case NetworkEventType.DataEvent:
                    int channelID = buffer[1023];
                    switch (channelID)
                    {
                        case 0: //Receive server list size
                            // A browser that is in game ignores list traffic.
                            if (!ig)
                                ReceiveServerListSize(buffer);
                            break;
                        case 1: //Receive server data
                            if (!ig)
                                ReceiveServerData(buffer);
                            break;
                        case 2: //Register server
                            ulong a;
                            ushort b;
                            int port;
                            // Only the text after the last colon of the reported address is kept,
                            // so an IPv4-mapped form such as ::ffff: followed by a dotted address
                            // keeps the dotted part; an address without a colon is kept whole.
                            string receivedIP = NetworkTransport.GetConnectionInfo(recHostId, recConnectionId, out port, out a, out b, out error);
                            for (int i = receivedIP.Length - 1; i >= 0; i--)
                            {
                                if (new string(receivedIP[i], 1) == ":")
                                {
                                    receivedIP = receivedIP.Remove(0, i + 1);
                                    break;
                                }
                            }
                            ReceiveServer(buffer, receivedIP);
                            break;
                        case 3: // Shake Hands
                            ReceiveServerHandshake(recConnectionId);
                            break;
                    }
                    break;
                case NetworkEventType.DisconnectEvent:
                    // A browser whose list host is unreachable or gone stops here, so the periodic
                    // refresh asks again.
                    if (!server)
                    {
                        started = false;
                    }
                    break;
            }

            // Entries with a non-empty name age by frame time. After 300 * 5.2 = 1560 seconds, or
            // 26 minutes, without a refresh from Add, the slot is blanked and can be reused.
            for (int i = 0; i < servers.len; i++)
            {
                if (servers.names[i] != string.Empty)
                {
                    servers.timers[i] += Time.deltaTime;
                    if (servers.timers[i] > 300 * 5.2f)
                    {
                        servers.timers[i] = 0;
                        servers.names[i] = string.Empty;
                        servers.IPs[i] = string.Empty;
                    }
                }
            }
        }
        else if(NetworkManager.singleton != null && !NetworkManager.singleton.isNetworkActive)
        {

            // When idle and no NetworkManager session is active, the list is requested again every
            // refreshTime seconds.
            refreshTimer += Time.deltaTime;
            if (refreshTimer > refreshTime)
            {
                refreshTimer = 0f;
                RetreiveServerList();
            }
        }
    }

    /// <summary>
    /// Sends the size, then windows of ten slots. The host list starts at 10 and Add grows it by
    /// 10, so its length is a multiple of ten. With 20 slots the loop runs i = 0, 1, 2 and skips 2,
    /// because 2 * 10 equals the length.
    /// </summary>
    void SendServerList(int targetID)
    {
        SendServerListSize(targetID);
        for (int i = 0; i <= servers.len / 10; i++)
        {
            if (i * 10 - servers.len != 0)
            {
                SendServerListPart(targetID, servers.GetSubset(i * 10, 10));
            }
        }
    }
    /// <summary>
    /// Sends one chunk tagged 1; empty slots go out along with filled ones.
    /// </summary>
    void SendServerListPart(int targetID, AllServers serverChunk)
    {
        byte error;
        byte[] buffer = new byte[1024];
        Stream memStream = new MemoryStream(buffer, 0, 1023);
        BinaryFormatter binForm = new BinaryFormatter();
        binForm.Serialize(memStream, serverChunk);

        int length = 1024;

        buffer[1023] = (byte)listComponent;

        NetworkTransport.Send(hostId, targetID, myReiliableChannelId, buffer, length, out error);
    }
    /// <summary>
    /// Sends the slot count, free slots included, as a serialised int tagged 0 through
    /// startListSend.
    /// </summary>
    void SendServerListSize(int targetID)
    {
        byte error;
        byte[] buffer = new byte[1024];
        Stream memStream = new MemoryStream(buffer, 0, 1023);
        BinaryFormatter binForm = new BinaryFormatter();
        binForm.Serialize(memStream, servers.len);

        int length = 1024;

        buffer[1023] = (byte)startListSend;

        NetworkTransport.Send(hostId, targetID, myReiliableChannelId, buffer, length, out error);
    }
    /// <summary>
    /// Tags the message 3; the receiver uses only the tag and the connection id, not the payload.
    /// </summary>
    void SendServerHandshake(int targetID)
    {
        byte error;
        byte[] buffer = new byte[1024];
        Stream memStream = new MemoryStream(buffer, 0, 1023);
        BinaryFormatter binForm = new BinaryFormatter();
        binForm.Serialize(memStream, "poop");

        int length = 1024;

        buffer[1023] = (byte)handshake;

        NetworkTransport.Send(hostId, targetID, myReiliableChannelId, buffer, length, out error);
    }


    /// <summary>
    /// A browser receives the same handshake and does nothing with it.
    /// </summary>
    void ReceiveServerHandshake(int connectionId)
    {
        // If we are a server who connected to a broswer to register
        if (intention == "register")
        {
            SendServerToBroswer(connectionId);
        }
    }
    /// <summary>
    /// Stores the expected count and resets the local list to zero slots, so the chunks that follow
    /// are written from slot 0.
    /// </summary>
    void ReceiveServerListSize(byte[] data)
    {
        BinaryFormatter binForm = new BinaryFormatter();
        binForm.Binder = new ServerListBinder();
        Stream memStream = new MemoryStream(data);
        listSize = (int)binForm.Deserialize(memStream);

        servers = new AllServers(0);
    }

    /// <summary>
    /// Appends one chunk at slot listPartsReceived, growing the list no further than listSize. With
    /// listSize 20, the first chunk of 10 grows 0 to 10 slots and fills 0 to 9. The second grows it
    /// to 20 and fills 10 to 19. The count then reaches 20, which redraws the UI buttons,
    /// disconnects and shuts the transport down.
    /// </summary>
    void ReceiveServerData(byte[] data)
    {
        // A registering server also receives the host's list, which it discards here.
        if (intention == "register")
        {
            return;
        }

        BinaryFormatter binForm = new BinaryFormatter();
        binForm.Binder = new ServerListBinder();
        Stream memStream = new MemoryStream(data);
        AllServers api = (AllServers)binForm.Deserialize(memStream);

        int needed = Mathf.Min(listSize, listPartsReceived + api.len);
        if (needed > servers.len)
        {
            AllServers grown = new AllServers(needed);
            servers.IPs.CopyTo(grown.IPs, 0);
            servers.names.CopyTo(grown.names, 0);
            servers.timers.CopyTo(grown.timers, 0);
            servers = grown;
        }

        int k = 0;
        for (int i = listPartsReceived; i < listPartsReceived + api.len; i++)
        {
            // Entries past listSize are dropped instead of being written past the end.
            if (i < servers.IPs.Length)
            {
                servers.IPs[i] = api.IPs[k];
                servers.names[i] = api.names[k];
                servers.timers[i] = api.timers[k];
            }
            k++;
        }


        listPartsReceived += api.len;
        if (listPartsReceived >= listSize)
        {
            sbUI.RedrawButtons();
            byte error;
            NetworkTransport.Disconnect(hostId, myConnectionId, out error);
            NetworkTransport.Shutdown();
            started = false;
        }
     }
    /// <summary>
    /// Runs on the list host: the sender's own IP field is replaced with the address seen on the
    /// connection before the entry is added.
    /// </summary>
    void ReceiveServer(byte[] data, string ip)
    {
        BinaryFormatter binForm = new BinaryFormatter();
        binForm.Binder = new ServerListBinder();
        Stream memStream = new MemoryStream(data);
        AllServers api = (AllServers)binForm.Deserialize(memStream);
        api.IPs[0] = ip;
        RegisterServer(api);
    }
    /// <summary>
    /// Adds or refreshes the entry through Add, so a repeat registration from one address renames
    /// it and resets its age. The name list text is appended every time, repeats included.
    /// </summary>
    void RegisterServer(AllServers serv)
    {

        servers.Add(serv.IPs[0], serv.names[0]);

        if(nameList != null)
        {
            nameListText.text += serv.names[0] + "\n";
        }
    }

    /// <summary>
    /// Stores the name both in player preferences and in the settings file.
    /// </summary>
    public void SetServerName(string servName)
    {
        PlayerPrefs.SetString("servName", servName);
        myServName = servName;
        WriteNewConfig(servName);
    }
}

/// <summary>
/// JSON shape of the settings file; the code reads and writes only name, and the other arrays are
/// carried through when the file is rewritten.
/// </summary>
[System.Serializable]
public class ServerInfo
{
    public string name;
    public string[] moderators = { "dummy1", "dummy2" };
    public string[] ipBans = { "dummyIP1", "dummyIP2" };
    public string[] admins = { "dummyAd1", "dummyAd2" };
}
