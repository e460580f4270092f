// Stand-in for Unity's NetworkServer, NetworkConnection and PlayerController: the server of this process, its
// connections (index = connectionId; 0 is a host's local client) and the players and objects it spawns. It listens
// on the manager's port for client starts: each connection over a Link is told the scene, and once the client has
// loaded it and is ready, gets the spawned objects and its player, then spawns, destroys, state changes and RPCs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Sockets;
using UnityEngine.SceneManagement;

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
        // The client at the other end: the local client of this process or one standing for a remote machine; or a
        // client start over a link, ready once it has loaded the server's scene.
        internal NetworkClient client;
        internal Link link;
        internal bool ready;

        internal bool isLocal { get { return client != null && client.local; } }

        // From the server: the server closes this connection and its client stops being connected.
        public void Disconnect()
        {
            NetworkServer.RemoveConnection(this);
            link?.Close();
            if (client != null)
                client.isConnected = false;
        }

        // Sends a message from the server to this connection's client.
        public bool Send(short msgType, MessageBase msg)
        {
            if (link != null)
            {
                link.Send(Packet.Message, w => Link.WriteMessage(w, msgType, msg));
                return true;
            }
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

        static TcpListener listener;

        static NetworkServer()
        {
            Host.EarlyUpdate += Receive;
            Host.EndOfFrame += SendState;
            Host.Resetting += () =>
            {
                Shutdown();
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
            if (ni.netId.Value != 0)
                return;
            ni.Register(NetworkIdentity.NextId(), true);
            foreach (NetworkConnection c in readyLinks)
                SendSpawn(c, ni);
        }

        static void SendSpawn(NetworkConnection c, NetworkIdentity ni)
        {
            c.link.Send(Packet.Spawn, w => ni.WriteSpawn(w, c));
        }

        // The client starts that have loaded the scene: spawns, destroys, state and RPCs go to them.
        static NetworkConnection[] readyLinks { get { return list.Where(c => c != null && c.link != null && c.ready).ToArray(); } }

        internal static void ToReadyLinks(Packet kind, Action<NetworkWriter> write)
        {
            foreach (NetworkConnection c in readyLinks)
                c.link.Send(kind, write);
        }

        // A connection to a client start (whose clock is its own).
        internal static bool Linked(int connectionId)
        {
            return active && connectionId >= 0 && connectionId < list.Count && list[connectionId] != null && list[connectionId].link != null;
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

        internal static void Listen(int port)
        {
            active = true;
            list.Clear();
            list.Add(null);
            try
            {
                listener = TcpListener.Create(port);
                listener.Start();
            }
            catch (SocketException e)
            {
                listener = null;
                Debug.LogError("StartServer listen on port " + port + " failed: " + e.Message);
            }
        }

        // Client starts: a new connection is told the scene; then what each sent, in order. A closed link is a
        // client gone.
        static void Receive()
        {
            while (active && listener != null && listener.Pending())
            {
                NetworkConnection c = new NetworkConnection { link = new Link(listener.AcceptTcpClient()), hostId = -1 };
                c.address = c.link.address;
                AddConnection(c);
                c.link.Send(Packet.Scene, w => w.Write(SceneManager.GetActiveScene().name));
            }
            foreach (NetworkConnection c in list.ToArray())
            {
                while (c != null && c.link != null && c.link.Receive(out Packet kind, out NetworkReader r))
                {
                    try
                    {
                        FromLink(c, kind, r);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e is System.Reflection.TargetInvocationException t ? t.InnerException : e);
                    }
                }
                if (c != null && c.link != null && c.link.closed)
                    c.Disconnect();
            }
        }

        static void FromLink(NetworkConnection conn, Packet kind, NetworkReader r)
        {
            switch (kind)
            {
                case Packet.Message:
                    short msgType = r.ReadInt16();
                    FromClient(conn, msgType, r.ReadBytesAndSize());
                    break;
                case Packet.Ready:
                    conn.ready = true;
                    foreach (NetworkIdentity ni in NetworkIdentity.All().Where(n => n.isServer && n.gameObject.activeSelf).OrderBy(n => n.netId.Value))
                        SendSpawn(conn, ni);
                    if (NetworkManager.singleton != null)
                        NetworkManager.singleton.AddPlayer(conn);
                    break;
                case Packet.Command:
                    NetworkIdentity.RunCall(r);
                    break;
                case Packet.LobbyReady:
                    NetworkIdentity player = NetworkIdentity.Find(r.ReadPackedUInt32());
                    bool ready = r.ReadBoolean();
                    if (player != null && player.GetComponent<NetworkLobbyPlayer>() != null)
                        player.GetComponent<NetworkLobbyPlayer>().SetReady(ready);
                    break;
            }
        }

        // A networked scene change: client starts load it and are ready again before they get anything more.
        internal static void ChangeScene(string sceneName)
        {
            foreach (NetworkConnection c in list.Where(c => c != null && c.link != null))
            {
                c.ready = false;
                c.link.Send(Packet.Scene, w => w.Write(sceneName));
            }
        }

        // At the end of each frame, each spawned object whose state changed sends it to the client starts; then what
        // the frame sent them goes.
        static void SendState()
        {
            if (!active)
                return;
            if (readyLinks.Length > 0)
            {
                foreach (NetworkIdentity ni in NetworkIdentity.All())
                {
                    byte[] state = ni != null && ni.isServer ? ni.ChangedState() : null;
                    if (state != null)
                        ToReadyLinks(Packet.State, w =>
                        {
                            w.WritePackedUInt32(ni.netId.Value);
                            w.WriteBytesAndSize(state, state.Length);
                        });
                }
            }
            foreach (NetworkConnection c in list.Where(c => c != null && c.link != null))
                c.link.Flush();
        }

        // Spawns the scene's networked objects, as the server does when it starts and after a scene change.
        internal static void SpawnSceneObjects()
        {
            foreach (GameObject g in Host.Live().ToArray())
            {
                NetworkIdentity ni = g.GetComponent<NetworkIdentity>();
                if (ni != null && ni.netId.Value == 0 && g.inScene)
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
            conn.link?.Close();
            conn.link = null;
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
            listener?.Stop();
            listener = null;
            if (!active)
                return;
            foreach (NetworkConnection c in list.ToArray())
            {
                if (c != null && c.client != null)
                    c.client.isConnected = false;
                c?.link?.Close();
            }
            active = false;
            list.Clear();
            handlers.Clear();
            NetworkClient.WorldStopped();
        }
    }
}
