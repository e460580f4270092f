// Stand-in for Unity's NetworkServer, NetworkConnection and PlayerController: the server of this process, its
// connections (index = connectionId; 0 is a host's local client) and the players and objects it spawns.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace UnityEngine.Networking
{
    public class PlayerController
    {
        public GameObject gameObject;
        public short playerControllerId;
    }

    public class NetworkConnection
    {
        public string address;
        public int connectionId;
        public int hostId;
        public readonly List<PlayerController> playerControllers = new List<PlayerController>();
        // The client at the other end: the local client of this process or one standing for a remote machine.
        internal NetworkClient client;

        internal bool isLocal { get { return client != null && client.local; } }

        // From the server: the server closes this connection and its client stops being connected.
        public void Disconnect()
        {
            NetworkServer.RemoveConnection(this);
            if (client != null)
                client.isConnected = false;
        }

        // Sends a message from the server to this connection's client.
        public bool Send(short msgType, MessageBase msg)
        {
            if (client == null)
                return false;
            client.FromServer(msgType, msg.ToBytes());
            return true;
        }
    }

    public static class NetworkServer
    {
        static readonly List<NetworkConnection> list = new List<NetworkConnection>();
        static readonly ReadOnlyCollection<NetworkConnection> readOnly = list.AsReadOnly();
        static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();

        static NetworkServer()
        {
            Host.Resetting += () =>
            {
                active = false;
                list.Clear();
                handlers.Clear();
            };
        }

        public static bool active { get; private set; }
        public static ReadOnlyCollection<NetworkConnection> connections { get { return readOnly; } }
        public static int serverHostId { get { return active ? 0 : -1; } }
        // A host: the server and its local client both run in this process.
        public static bool localClientActive { get { return active && NetworkClient.localClient != null && NetworkClient.localClient.isConnected; } }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) { handlers[msgType] = handler; }

        public static bool SendToAll(short msgType, MessageBase msg)
        {
            foreach (NetworkConnection c in list.ToArray())
                c?.Send(msgType, msg);
            return true;
        }

        public static void SendToClient(int connectionId, short msgType, MessageBase msg)
        {
            if (connectionId >= 0 && connectionId < list.Count)
                list[connectionId]?.Send(msgType, msg);
        }

        public static void Spawn(GameObject obj)
        {
            NetworkIdentity ni = obj == null ? null : obj.GetComponent<NetworkIdentity>();
            if (ni == null || !active)
            {
                Debug.LogError("SpawnObject " + obj + " needs a NetworkIdentity and an active server.");
                return;
            }
            if (ni.netId.Value == 0)
                ni.Register(NetworkIdentity.NextId(), true);
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            NetworkIdentity ni = player.GetComponent<NetworkIdentity>();
            if (ni == null)
            {
                Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity.");
                return false;
            }
            PlayerController pc = new PlayerController { gameObject = player, playerControllerId = playerControllerId };
            int i = conn.playerControllers.FindIndex(p => p.playerControllerId == playerControllerId);
            if (i >= 0)
                conn.playerControllers[i] = pc;
            else
                conn.playerControllers.Add(pc);
            ni.conn = conn;
            // A player the client simulates is owned by its connection.
            if (ni.localPlayerAuthority)
                ni.owner = conn;
            ni.localPlayer = conn.isLocal;
            Spawn(player);
            return true;
        }

        internal static void Listen()
        {
            active = true;
            list.Clear();
            list.Add(null);
        }

        // Spawns the scene's networked objects, as the server does when it starts and after a scene change.
        internal static void SpawnSceneObjects()
        {
            foreach (GameObject g in Host.Live().ToArray())
            {
                NetworkIdentity ni = g.GetComponent<NetworkIdentity>();
                if (ni != null && ni.netId.Value == 0)
                {
                    Spawn(g);
                    ni.sceneObject = true;
                }
            }
        }

        internal static void AddConnection(NetworkConnection conn)
        {
            if (conn.isLocal && list[0] == null)
                conn.connectionId = 0;
            else
            {
                conn.connectionId = list.Count;
                list.Add(null);
            }
            list[conn.connectionId] = conn;
        }

        // A client left: its players (lobby player too) go and what it owned returns to the server.
        internal static void RemoveConnection(NetworkConnection conn)
        {
            if (!active || conn.connectionId >= list.Count || list[conn.connectionId] != conn)
                return;
            list[conn.connectionId] = null;
            conn.playerControllers.Clear();
            foreach (NetworkIdentity ni in NetworkIdentity.All())
            {
                if (ni.conn == conn)
                    Object.Destroy(ni.gameObject);
                if (ni.owner == conn)
                    ni.owner = null;
            }
        }

        internal static void FromClient(NetworkConnection conn, short msgType, byte[] data)
        {
            NetworkMessage.Handle(handlers, msgType, data, conn);
        }

        internal static void Shutdown()
        {
            if (!active)
                return;
            foreach (NetworkConnection c in list.ToArray())
                if (c != null && c.client != null)
                    c.client.isConnected = false;
            active = false;
            list.Clear();
            handlers.Clear();
            NetworkClient.WorldStopped();
        }
    }
}
