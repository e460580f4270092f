// Stand-in for Unity's NetworkManager, NetworkLobbyManager and NetworkLobbyPlayer: one process is a dedicated
// server, a host (server plus its local client sharing the same objects) or a client of a server start; players are
// added for each connection; a networked scene change loads the scene here, spawns its objects and re-adds the
// players (a client start's once it has loaded the scene too). A client start spawns from the registered prefabs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        public bool dontDestroyOnLoad = true;
        public int maxConnections = 4;
        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public GameObject playerPrefab;
        public List<GameObject> spawnPrefabs = new List<GameObject>();
        [NonSerialized] public NetworkClient client;
        [NonSerialized] public bool isNetworkActive;

        static NetworkManager()
        {
            Host.Resetting += () => singleton = null;
        }

        // A second manager loaded with a scene gives way to the one kept across loads.
        internal override void EngineAwake()
        {
            if (singleton != null && dontDestroyOnLoad)
            {
                Destroy(gameObject);
                return;
            }
            singleton = this;
            if (dontDestroyOnLoad)
                DontDestroyOnLoad(gameObject);
        }

        public int numPlayers
        {
            get { return NetworkServer.connections.Where(c => c != null).Sum(c => c.playerControllers.Count(p => p.gameObject != null)); }
        }

        public bool StartServer()
        {
            if (NetworkServer.active)
                return false;
            NetworkServer.Listen(networkPort);
            OnStartServer();
            NetworkServer.SpawnSceneObjects();
            isNetworkActive = true;
            return true;
        }

        public NetworkClient StartHost()
        {
            StartServer();
            return StartClient();
        }

        public NetworkClient StartClient()
        {
            client = new NetworkClient { local = true };
            isNetworkActive = true;
            client.Connect(networkAddress, networkPort);
            return client;
        }

        public void StopClient()
        {
            if (client != null)
                client.Shutdown();
            client = null;
            isNetworkActive = NetworkServer.active;
        }

        public void StopServer()
        {
            NetworkServer.Shutdown();
            isNetworkActive = client != null;
        }

        public void StopHost()
        {
            StopClient();
            StopServer();
        }

        public bool IsClientConnected() { return client != null && client.isConnected; }

        // Stops everything this manager runs and lets go of the singleton; calling it again does nothing.
        public static void Shutdown()
        {
            if (singleton == null)
                return;
            singleton.StopHost();
            singleton = null;
        }

        public void ServerChangeScene(string newSceneName)
        {
            if (!NetworkServer.active)
                return;
            NetworkServer.ChangeScene(newSceneName);
            SceneManager.LoadScene(newSceneName);
            UnityAction<Scene, Scene> loaded = null;
            loaded = (from, to) =>
            {
                SceneManager.activeSceneChanged -= loaded;
                NetworkServer.SpawnSceneObjects();
                foreach (NetworkConnection c in NetworkServer.connections.ToArray())
                    if (c != null && c.link == null)
                        AddPlayer(c);
            };
            SceneManager.activeSceneChanged += loaded;
        }

        internal virtual void OnStartServer() { }

        // What a client start may spawn: spawnPrefabs and the player prefab.
        internal virtual IEnumerable<GameObject> registeredPrefabs { get { return spawnPrefabs.Append(playerPrefab); } }

        // The player the server creates for a connection that has none (players of an unloaded scene are gone).
        internal virtual void AddPlayer(NetworkConnection conn)
        {
            conn.playerControllers.RemoveAll(p => p.gameObject == null);
            if (playerPrefab != null && conn.playerControllers.Count == 0)
                NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab), 0);
        }
    }

    public class NetworkLobbyManager : NetworkManager
    {
        public string lobbyScene = "";
        public string playScene = "";
        public NetworkLobbyPlayer lobbyPlayerPrefab;
        public GameObject gamePlayerPrefab;
        public int maxPlayers = 4;
        [NonSerialized] public NetworkLobbyPlayer[] lobbySlots = new NetworkLobbyPlayer[0];

        internal override void OnStartServer() { lobbySlots = new NetworkLobbyPlayer[maxPlayers]; }

        internal override IEnumerable<GameObject> registeredPrefabs
        {
            get { return base.registeredPrefabs.Append(lobbyPlayerPrefab == null ? null : lobbyPlayerPrefab.gameObject).Append(gamePlayerPrefab); }
        }

        // In the lobby scene each connection gets a lobby player in a free slot, kept across scene loads; in
        // any other scene a game player takes its lobby player's place (the old object stays).
        internal override void AddPlayer(NetworkConnection conn)
        {
            conn.playerControllers.RemoveAll(p => p.gameObject == null);
            GameObject current = conn.playerControllers.Count > 0 ? conn.playerControllers[0].gameObject : null;
            if (!string.IsNullOrEmpty(lobbyScene) && SceneManager.GetActiveScene().name == lobbyScene)
            {
                int slot = Array.FindIndex(lobbySlots, s => s == null);
                if (current != null || lobbyPlayerPrefab == null || slot < 0)
                    return;
                NetworkLobbyPlayer lp = Instantiate(lobbyPlayerPrefab.gameObject).GetComponent<NetworkLobbyPlayer>();
                lp.slot = (byte)slot;
                lobbySlots[slot] = lp;
                DontDestroyOnLoad(lp.gameObject);
                NetworkServer.AddPlayerForConnection(conn, lp.gameObject, 0);
            }
            else if (gamePlayerPrefab != null && (current == null || current.GetComponent<NetworkLobbyPlayer>() != null))
                NetworkServer.AddPlayerForConnection(conn, Instantiate(gamePlayerPrefab), 0);
        }
    }

    public class NetworkLobbyPlayer : NetworkBehaviour
    {
        [NonSerialized] public bool readyToBegin;
        [NonSerialized] public byte slot;

        // From the client (a client start sends it to its server): the server marks this player (not) ready, then
        // each client hears of it.
        public void SendReadyToBeginMessage() { AskReady(true); }
        public void SendNotReadyToBeginMessage() { AskReady(false); }

        void AskReady(bool ready)
        {
            if (NetworkServer.active)
                SetReady(ready);
            else if (NetworkClient.localClient != null)
                NetworkClient.localClient.ToServer(Packet.LobbyReady, w =>
                {
                    w.WritePackedUInt32(netId.Value);
                    w.Write(ready);
                });
        }

        internal void SetReady(bool ready)
        {
            if (!NetworkServer.active)
                return;
            readyToBegin = ready;
            NetworkServer.ToReadyLinks(Packet.LobbyReady, w =>
            {
                w.WritePackedUInt32(netId.Value);
                w.Write(ready);
            });
            NetworkClient local = NetworkClient.localClient;
            if (local != null)
                local.Queue(() =>
                {
                    if (this != null)
                        OnClientReady(ready);
                });
        }

        public virtual void OnClientReady(bool readyState) { }

        public override bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            writer.WritePackedUInt32(slot);
            writer.Write(readyToBegin);
            return true;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            slot = (byte)reader.ReadPackedUInt32();
            readyToBegin = reader.ReadBoolean();
        }

        internal override void OnRemoved()
        {
            if (NetworkManager.singleton is NetworkLobbyManager m && slot < m.lobbySlots.Length && m.lobbySlots[slot] == this)
                m.lobbySlots[slot] = null;
        }
    }
}
