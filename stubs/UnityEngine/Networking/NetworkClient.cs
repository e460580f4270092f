// Stand-in for Unity's NetworkClient. The local client (made by NetworkManager) is this start's: a host's shares
// this world's objects with the server and handles what it sends on its next frame; with no server in this process
// it connects over a Link to the server start at the address and port it is given, loads the scene that server
// tells it, spawns what it spawns and takes in what arrives on its next frame. Any other client stands for a remote
// machine reaching a server of this process (tests): the server adds its player and runs its commands, and what the
// server sends it is kept in received/rpcs for reading; its own world is not simulated.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        static readonly List<NetworkClient> all = new List<NetworkClient>();

        readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        readonly List<Action> pending = new List<Action>();
        internal bool local;
        // To a server start: the connection being made, then the link.
        TcpClient tcp;
        Task connecting;
        Link link;

        // What the server sent to a remote client: messages, and RPCs by method name with their arguments.
        public readonly List<NetworkMessage> received = new List<NetworkMessage>();
        public readonly List<KeyValuePair<string, object[]>> rpcs = new List<KeyValuePair<string, object[]>>();

        static NetworkClient()
        {
            Host.EarlyUpdate += DeliverPending;
            Host.EndOfFrame += () =>
            {
                foreach (NetworkClient c in all)
                    c.link?.Flush();
            };
            Host.Resetting += () =>
            {
                foreach (NetworkClient c in all)
                {
                    c.link?.Close();
                    c.tcp?.Dispose();
                }
                all.Clear();
            };
        }

        public NetworkClient() { all.Add(this); }

        // A client runs on this machine: the local one (the others stand for other machines).
        public static bool active { get { return localClient != null; } }
        internal static NetworkClient localClient { get { return all.FirstOrDefault(c => c.local); } }
        internal static IEnumerable<NetworkClient> remotes { get { return all.Where(c => !c.local && c.isConnected).ToArray(); } }

        public NetworkConnection connection { get; private set; }
        public bool isConnected { get; internal set; }

        // Connects to the server of this process where one runs. The local client of a start without a server
        // connects to serverIp:serverPort; where nothing answers it never connects, as for a server that does not
        // answer. Another client with no server here waits forever.
        public void Connect(string serverIp, int serverPort)
        {
            connection = new NetworkConnection { address = local ? "localClient" : "::ffff:127.0.0.1", connectionId = 1, client = this };
            if (NetworkServer.active)
            {
                NetworkServer.AddConnection(connection);
                isConnected = true;
                if (NetworkManager.singleton != null)
                    NetworkManager.singleton.AddPlayer(connection);
            }
            else if (local)
            {
                // The peer keeps its own clock (see NetworkTransport.GetRemoteDelayTimeMS).
                connection.hostId = -1;
                connection.address = serverIp;
                tcp = new TcpClient();
                connecting = tcp.ConnectAsync(serverIp, serverPort);
            }
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { handlers[msgType] = handler; }

        // To the server, handled at once.
        public bool Send(short msgType, MessageBase msg)
        {
            if (link != null)
                return ToServer(Packet.Message, w => Link.WriteMessage(w, msgType, msg));
            if (!isConnected || !NetworkServer.active)
                return false;
            NetworkServer.FromClient(connection, msgType, msg.ToBytes());
            return true;
        }

        // To the server start, once connected.
        internal bool ToServer(Packet kind, Action<NetworkWriter> write)
        {
            if (link == null || !isConnected)
                return false;
            link.Send(kind, write);
            return true;
        }

        public void Shutdown()
        {
            all.Remove(this);
            link?.Close();
            link = null;
            tcp?.Dispose();
            tcp = null;
            if (isConnected)
                NetworkServer.RemoveConnection(connection);
            isConnected = false;
            pending.Clear();
            WorldStopped();
        }

        public static void ShutdownAll()
        {
            foreach (NetworkClient c in all.ToArray())
                c.Shutdown();
        }

        // Host side: hands this client a message as its server would send it; the handler runs at once.
        public void Deliver(short msgType, MessageBase msg)
        {
            NetworkMessage.Handle(handlers, msgType, msg.ToBytes(), connection);
        }

        internal void FromServer(short msgType, byte[] data)
        {
            if (local)
                Queue(() => NetworkMessage.Handle(handlers, msgType, data, connection));
            else
                received.Add(new NetworkMessage { msgType = msgType, conn = connection, reader = new NetworkReader(data) });
        }

        // Work for this client's next frame (messages, RPCs, ready changes), in the order it was sent.
        internal void Queue(Action action) { pending.Add(action); }

        static void DeliverPending()
        {
            foreach (NetworkClient c in all.ToArray())
            {
                c.TakeIn();
                Action[] due = c.pending.ToArray();
                c.pending.Clear();
                foreach (Action a in due)
                {
                    try
                    {
                        a();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e is System.Reflection.TargetInvocationException t ? t.InnerException : e);
                    }
                }
            }
        }

        // From the server start: the connection made (connected once the server has answered), then the packets
        // that arrived, in order; a link the server closed stops this client, as UNet's OnClientDisconnect does.
        void TakeIn()
        {
            if (connecting != null && connecting.IsCompleted)
            {
                if (connecting.IsCompletedSuccessfully)
                    link = new Link(tcp);
                connecting = null;
            }
            while (link != null && link.Receive(out Packet kind, out NetworkReader r))
            {
                try
                {
                    FromServer(kind, r);
                }
                catch (Exception e)
                {
                    Debug.LogException(e is System.Reflection.TargetInvocationException t ? t.InnerException : e);
                }
            }
            if (link != null && link.closed)
            {
                isConnected = false;
                if (NetworkManager.singleton != null && NetworkManager.singleton.client == this)
                    NetworkManager.singleton.StopClient();
                else
                    Shutdown();
            }
        }

        void FromServer(Packet kind, NetworkReader r)
        {
            switch (kind)
            {
                case Packet.Message:
                    short msgType = r.ReadInt16();
                    NetworkMessage.Handle(handlers, msgType, r.ReadBytesAndSize(), connection);
                    break;
                case Packet.Scene:
                    // The server's first word: the connection stands.
                    isConnected = true;
                    string scene = r.ReadString();
                    if (SceneManager.GetActiveScene().name == scene)
                        Ready();
                    else
                    {
                        UnityAction<Scene, Scene> loaded = null;
                        loaded = (from, to) =>
                        {
                            SceneManager.activeSceneChanged -= loaded;
                            Ready();
                        };
                        SceneManager.activeSceneChanged += loaded;
                        SceneManager.LoadScene(scene);
                    }
                    break;
                case Packet.Spawn:
                    NetworkIdentity.ReadSpawn(r);
                    break;
                case Packet.Destroy:
                    NetworkIdentity gone = NetworkIdentity.Find(r.ReadPackedUInt32());
                    if (gone != null)
                        Object.Destroy(gone.gameObject);
                    break;
                case Packet.State:
                    NetworkIdentity changed = NetworkIdentity.Find(r.ReadPackedUInt32());
                    byte[] state = r.ReadBytesAndSize();
                    if (changed != null)
                        changed.SetState(state, false);
                    break;
                case Packet.Rpc:
                    NetworkIdentity.RunCall(r);
                    break;
                case Packet.RawRpc:
                    NetworkBehaviour.RunRawRpc(r.ReadBytesAndSize());
                    break;
                case Packet.Authority:
                    NetworkIdentity owned = NetworkIdentity.Find(r.ReadPackedUInt32());
                    bool authority = r.ReadBoolean();
                    if (owned != null)
                        owned.clientAuthority = authority;
                    break;
                case Packet.LobbyReady:
                    NetworkIdentity lobbyPlayer = NetworkIdentity.Find(r.ReadPackedUInt32());
                    bool ready = r.ReadBoolean();
                    NetworkLobbyPlayer lp = lobbyPlayer == null ? null : lobbyPlayer.GetComponent<NetworkLobbyPlayer>();
                    if (lp != null)
                    {
                        lp.readyToBegin = ready;
                        lp.OnClientReady(ready);
                    }
                    break;
            }
        }

        // As UNet's ClientScene.Ready once the server's scene is loaded: the scene's networked objects wait, inactive,
        // for the server to spawn them; then the server sends this client the world and adds its player.
        void Ready()
        {
            if (link == null)
                return;
            foreach (GameObject g in Host.LiveObjects())
            {
                NetworkIdentity ni = g.GetComponent<NetworkIdentity>();
                if (ni != null && ni.netId.Value == 0 && g.inScene)
                    g.SetActive(false);
            }
            link.Send(Packet.Ready, w => { });
        }

        // With neither a server nor a local client left, the spawned objects go.
        internal static void WorldStopped()
        {
            if (!NetworkServer.active && localClient == null)
                NetworkIdentity.ClearWorld();
        }
    }
}
