// Stand-in for Unity's NetworkClient. A client reaches only a server in this process. The local client (made by
// NetworkManager: a host's, or a client world's) shares this world's objects and handles what the server sends on
// its next frame. Any other client stands for a remote machine: the server adds its player and runs its commands,
// and what the server sends it is kept in received/rpcs for reading; its own world is not simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        static readonly List<NetworkClient> all = new List<NetworkClient>();

        readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        readonly List<Action> pending = new List<Action>();
        internal bool local;

        // What the server sent to a remote client: messages, and RPCs by method name with their arguments.
        public readonly List<NetworkMessage> received = new List<NetworkMessage>();
        public readonly List<KeyValuePair<string, object[]>> rpcs = new List<KeyValuePair<string, object[]>>();

        static NetworkClient()
        {
            Host.EarlyUpdate += DeliverPending;
            Host.Resetting += () => all.Clear();
        }

        public NetworkClient() { all.Add(this); }

        // A client runs on this machine: the local one (the others stand for other machines).
        public static bool active { get { return localClient != null; } }
        internal static NetworkClient localClient { get { return all.FirstOrDefault(c => c.local); } }
        internal static IEnumerable<NetworkClient> remotes { get { return all.Where(c => !c.local && c.isConnected).ToArray(); } }

        public NetworkConnection connection { get; private set; }
        public bool isConnected { get; internal set; }

        // Connects iff a server runs in this process; otherwise the client waits forever, as for a server that
        // does not answer.
        public void Connect(string serverIp, int serverPort)
        {
            connection = new NetworkConnection { address = local ? "localClient" : "::ffff:127.0.0.1", connectionId = 1, client = this };
            if (!NetworkServer.active)
                return;
            NetworkServer.AddConnection(connection);
            isConnected = true;
            if (NetworkManager.singleton != null)
                NetworkManager.singleton.AddPlayer(connection);
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { handlers[msgType] = handler; }

        // To the server, handled at once.
        public bool Send(short msgType, MessageBase msg)
        {
            if (!isConnected || !NetworkServer.active)
                return false;
            NetworkServer.FromClient(connection, msgType, msg.ToBytes());
            return true;
        }

        public void Shutdown()
        {
            all.Remove(this);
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

        // With neither a server nor a local client left, the spawned objects go.
        internal static void WorldStopped()
        {
            if (!NetworkServer.active && localClient == null)
                NetworkIdentity.ClearWorld();
        }
    }
}
