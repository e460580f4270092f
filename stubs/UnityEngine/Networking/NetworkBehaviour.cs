// Stand-in for Unity's NetworkBehaviour, the UNet attributes and the runtime half of the UNet weaver: the weaver
// stand-in (stubs/Weaver) routes [Command] and [ClientRpc] calls and SyncVar setters through NetworkWeaver.
using System;
using System.Collections.Generic;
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

        // A woven RPC message ([short size][short 2][packed hash][netId][payload]) from the server: each local
        // client runs the registered handler next frame on the object with that net id, the reader at the payload.
        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
        {
            if (!NetworkServer.active)
                return;
            NetworkWeaver.Record(rpcName, null);
            NetworkClient local = NetworkClient.localClient;
            if (local == null)
                return;
            byte[] data = writer.ToArray();
            local.Queue(() =>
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
            });
        }
    }

    // What the weaver's generated code calls. Arguments cross as they would on the wire (GameObjects as net ids).
    public static class NetworkWeaver
    {
        // A command runs at once on the object when a server runs in this process; elsewhere it is dropped.
        public static void Command(NetworkBehaviour self, Type type, string method, object[] args)
        {
            if (!NetworkServer.active)
                return;
            MethodInfo m = Messages.Find(type, method);
            Host.Invoke(m, self, Serial.ReadArgs(m, Serial.WriteArgs(m, args)));
        }

        // An RPC runs on the local client's next frame (a host's or a client world's); remote clients record it.
        public static void ClientRpc(NetworkBehaviour self, Type type, string method, object[] args)
        {
            if (NetworkServer.active)
                Record(method, args);
            NetworkClient local = NetworkClient.localClient;
            if (local == null)
                return;
            MethodInfo m = Messages.Find(type, method);
            byte[] data = Serial.WriteArgs(m, args);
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

        // SyncVars are numbered from the base class down, in declaration order.
        static uint DirtyBit(Type type, FieldInfo field)
        {
            List<Type> chain = new List<Type>();
            for (Type t = type; t != typeof(NetworkBehaviour); t = t.BaseType)
                chain.Insert(0, t);
            int index = 0;
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f == field)
                        return 1u << index;
                    if (f.IsDefined(typeof(SyncVarAttribute), false))
                        index++;
                }
            }
            return 0;
        }
    }
}
