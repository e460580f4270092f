// Stand-in for Unity's NetworkBehaviour, the UNet attributes and the runtime half of the UNet weaver: the weaver
// stand-in (stubs/Weaver) routes [Command] and [ClientRpc] calls and SyncVar setters through NetworkWeaver.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { public string hook; }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { public int channel; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { public int channel; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerCallbackAttribute : Attribute { }

    public static class NetworkCRC
    {
        // Registers a behaviour's channel layout for the CRC check between peers; peers here share one build.
        public static void RegisterBehaviour(string name, int channel) { }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

        // RPC handlers registered by the classes' static constructors (once per process, so kept across Host.Reset).
        static readonly Dictionary<int, KeyValuePair<Type, CmdDelegate>> rpcHandlers = new Dictionary<int, KeyValuePair<Type, CmdDelegate>>();

        [NonSerialized] uint dirtyBits;
        [NonSerialized] internal bool hookGuard;

        NetworkIdentity identity { get { return GetComponentInParent<NetworkIdentity>(); } }

        public bool isServer { get { NetworkIdentity ni = identity; return ni != null && ni.isServer; } }
        public bool isClient { get { NetworkIdentity ni = identity; return ni != null && ni.isClient; } }
        public bool isLocalPlayer { get { NetworkIdentity ni = identity; return ni != null && ni.isLocalPlayer; } }
        public bool hasAuthority { get { NetworkIdentity ni = identity; return ni != null && ni.hasAuthority; } }
        public NetworkConnection connectionToClient { get { NetworkIdentity ni = identity; return ni == null ? null : ni.connectionToClient; } }
        public NetworkInstanceId netId { get { NetworkIdentity ni = identity; return ni == null ? default(NetworkInstanceId) : ni.netId; } }
        public uint syncVarDirtyBits { get { return dirtyBits; } }

        public void SetDirtyBit(uint dirtyBit) { dirtyBits |= dirtyBit; }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) { return false; }
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }

        protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
        {
            rpcHandlers[cmdHash] = new KeyValuePair<Type, CmdDelegate>(invokeClass, func);
        }

        // A woven RPC message ([short size][short 2][packed hash][netId][payload]) from the server: each client
        // (the local one next frame, client starts as it arrives) runs the registered handler on the object with that
        // net id, the reader at the payload.
        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
        {
            if (!NetworkServer.active)
                return;
            NetworkWeaver.Record(rpcName, null);
            byte[] data = writer.ToArray();
            NetworkServer.ToReadyLinks(Packet.RawRpc, w => w.WriteBytesAndSize(data, data.Length));
            NetworkClient local = NetworkClient.localClient;
            if (local != null)
                local.Queue(() => RunRawRpc(data));
        }

        internal static void RunRawRpc(byte[] data)
        {
            NetworkReader r = new NetworkReader(data);
            r.ReadInt16();
            r.ReadInt16();
            int hash = (int)r.ReadPackedUInt32();
            NetworkIdentity ni = NetworkIdentity.Find(r.ReadPackedUInt32());
            if (ni == null || !rpcHandlers.TryGetValue(hash, out var h))
                return;
            NetworkBehaviour target = ni.GetComponent(h.Key) as NetworkBehaviour;
            if (target != null)
                h.Value(target, r);
        }
    }

    // What the weaver's generated code calls. Arguments cross as they would on the wire (GameObjects as net ids).
    public static class NetworkWeaver
    {
        // A command runs at once on the object when a server runs in this process; a client start sends it to its
        // server, for its player or an object it has authority over. A null receiver throws, as in Unity.
        public static void Command(NetworkBehaviour self, Type type, string method, object[] args)
        {
            if ((object)self == null)
                throw new NullReferenceException();
            MethodInfo m = Messages.Find(type, method);
            byte[] data = Serial.WriteArgs(m, args);
            if (NetworkServer.active)
                Host.Invoke(m, self, Serial.ReadArgs(m, data));
            else if (!self.isLocalPlayer && !self.hasAuthority)
                Debug.Log("Trying to send command for object without authority.");
            else if (NetworkClient.localClient != null)
                NetworkClient.localClient.ToServer(Packet.Command, w => NetworkIdentity.WriteCall(w, self, method, data));
        }

        // An RPC from the server runs on the local client's next frame and goes to each client start; remote
        // clients of this process record it. Called where no server runs, it is refused, as in Unity.
        public static void ClientRpc(NetworkBehaviour self, Type type, string method, object[] args)
        {
            if ((object)self == null)
                throw new NullReferenceException();
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function " + method + " called on client.");
                return;
            }
            Record(method, args);
            MethodInfo m = Messages.Find(type, method);
            byte[] data = Serial.WriteArgs(m, args);
            NetworkServer.ToReadyLinks(Packet.Rpc, w => NetworkIdentity.WriteCall(w, self, method, data));
            NetworkClient local = NetworkClient.localClient;
            if (local == null)
                return;
            local.Queue(() =>
            {
                if (self != null)
                    Host.Invoke(m, self, Serial.ReadArgs(m, data));
            });
        }

        internal static void Record(string method, object[] args)
        {
            foreach (NetworkClient c in NetworkClient.remotes)
                c.rpcs.Add(new KeyValuePair<string, object[]>(method, args));
        }

        public static T GetSyncVar<T>(NetworkBehaviour self, Type type, string field)
        {
            return (T)Field(type, field).GetValue(self);
        }

        // Sets a SyncVar and marks it dirty; on a host its hook runs first with the new value.
        public static void SetSyncVar<T>(NetworkBehaviour self, Type type, string field, T value)
        {
            FieldInfo f = Field(type, field);
            string hook = f.GetCustomAttribute<SyncVarAttribute>().hook;
            if (!string.IsNullOrEmpty(hook) && NetworkServer.localClientActive && !self.hookGuard)
            {
                self.hookGuard = true;
                try
                {
                    Host.Invoke(Messages.Find(type, hook), self, new object[] { value });
                }
                finally
                {
                    self.hookGuard = false;
                }
            }
            f.SetValue(self, value);
            self.SetDirtyBit(DirtyBit(type, f));
        }

        static FieldInfo Field(Type type, string name)
        {
            return type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        static readonly Dictionary<Type, FieldInfo[]> syncVars = new Dictionary<Type, FieldInfo[]>();

        // A class's SyncVars, numbered from the base class down, in declaration order.
        internal static FieldInfo[] SyncVars(Type type)
        {
            if (syncVars.TryGetValue(type, out FieldInfo[] found))
                return found;
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type t = type; t != typeof(NetworkBehaviour); t = t.BaseType)
                fields.InsertRange(0, t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => f.IsDefined(typeof(SyncVarAttribute), false)));
            return syncVars[type] = fields.ToArray();
        }

        static uint DirtyBit(Type type, FieldInfo field)
        {
            int index = Array.IndexOf(SyncVars(type), field);
            return index < 0 ? 0 : 1u << index;
        }
    }
}
