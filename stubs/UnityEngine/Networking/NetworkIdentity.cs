// Stand-in for Unity's NetworkIdentity and NetworkInstanceId: net ids of spawned objects in this process's one
// world, their owners and authority as UNet defines them, and how a spawned object, its state (each behaviour's
// OnSerialize, then its SyncVars) and calls of its behaviours cross to a client start. The runtime state is
// [NonSerialized] so an Instantiate copy starts unspawned.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Networking
{
    public struct NetworkInstanceId
    {
        readonly uint value;

        public NetworkInstanceId(uint value) { this.value = value; }

        public uint Value { get { return value; } }
        public override string ToString() { return value.ToString(); }
    }

    public sealed class NetworkIdentity : MonoBehaviour
    {
        static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        static uint nextId = 1;

        // Set in the inspector: the owning client (its player, or the one given authority) simulates the object.
        public bool localPlayerAuthority;

        [NonSerialized] uint id;
        [NonSerialized] internal bool serverSide, sceneObject, localPlayer, clientAuthority;
        [NonSerialized] internal NetworkConnection conn, owner;
        // The prefab this object was made from (a client start makes its copy from the registered prefab of that
        // name), the state last sent to client starts, and this object's own behaviours.
        [NonSerialized] internal GameObject prefab;
        [NonSerialized] byte[] sentState;
        [NonSerialized] NetworkBehaviour[] behaviours;

        static NetworkIdentity()
        {
            Host.Resetting += () =>
            {
                spawned.Clear();
                nextId = 1;
            };
        }

        public NetworkInstanceId netId { get { return new NetworkInstanceId(id); } }
        public bool isServer { get { return id != 0 && serverSide && NetworkServer.active; } }
        public bool isClient { get { return id != 0 && NetworkClient.localClient != null; } }
        public bool isLocalPlayer { get { return id != 0 && localPlayer; } }
        public NetworkConnection connectionToClient { get { return conn; } }
        public NetworkConnection clientAuthorityOwner { get { return owner; } }

        // Authority lies with the owning client where it lives in this process, else with the server unless the
        // object waits for a client owner (localPlayerAuthority).
        public bool hasAuthority
        {
            get
            {
                if (id == 0)
                    return false;
                if (!serverSide)
                    return clientAuthority || (localPlayer && localPlayerAuthority);
                NetworkConnection by = owner ?? (localPlayerAuthority ? conn : null);
                return by != null ? by.isLocal : !localPlayerAuthority;
            }
        }

        public bool AssignClientAuthority(NetworkConnection conn)
        {
            if (!isServer || !localPlayerAuthority || conn == null || (owner != null && owner != conn))
            {
                Debug.LogError("AssignClientAuthority for " + gameObject + " refused: needs a spawned object on the server with LocalPlayerAuthority and no other owner.");
                return false;
            }
            owner = conn;
            TellOwner(true);
            return true;
        }

        public bool RemoveClientAuthority(NetworkConnection conn)
        {
            if (!isServer || owner == null || owner != conn)
            {
                Debug.LogError("RemoveClientAuthority for " + gameObject + " refused: the connection is not its owner.");
                return false;
            }
            TellOwner(false);
            owner = null;
            return true;
        }

        // A client start hears it has (or no longer has) authority over this object.
        void TellOwner(bool authority)
        {
            if (owner.link != null && owner.ready)
                owner.link.Send(Packet.Authority, w =>
                {
                    w.WritePackedUInt32(id);
                    w.Write(authority);
                });
        }

        internal void Register(uint netId, bool server)
        {
            id = netId;
            serverSide = server;
            spawned[netId] = this;
        }

        internal static uint NextId() { return nextId++; }

        internal static NetworkIdentity Find(uint netId)
        {
            return netId != 0 && spawned.TryGetValue(netId, out NetworkIdentity ni) && ni != null ? ni : null;
        }

        internal static IEnumerable<NetworkIdentity> All() { return spawned.Values.ToArray(); }

        internal override void OnRemoved()
        {
            if (id != 0 && spawned.TryGetValue(id, out NetworkIdentity ni) && ni == (object)this)
            {
                spawned.Remove(id);
                if (isServer)
                    NetworkServer.ToReadyLinks(Packet.Destroy, w => w.WritePackedUInt32(id));
            }
        }

        // The behaviours of this object and its children that are not under another identity, in the same order on
        // every peer.
        internal NetworkBehaviour[] Behaviours()
        {
            if (behaviours == null)
                behaviours = GetComponentsInChildren<NetworkBehaviour>(true).Where(b => b.GetComponentInParent<NetworkIdentity>() == this).ToArray();
            return behaviours;
        }

        byte[] State()
        {
            NetworkWriter w = new NetworkWriter();
            foreach (NetworkBehaviour b in Behaviours())
            {
                b.OnSerialize(w, true);
                foreach (FieldInfo f in NetworkWeaver.SyncVars(b.GetType()))
                    Serial.Write(w, f.FieldType, f.GetValue(b));
            }
            return w.ToArray();
        }

        // The state, where it differs from what was last sent.
        internal byte[] ChangedState()
        {
            byte[] state = State();
            if (sentState != null && state.SequenceEqual(sentState))
                return null;
            sentState = state;
            return state;
        }

        // On a client: the server's state. After the spawn, a SyncVar that changed goes through its hook.
        internal void SetState(byte[] state, bool initial)
        {
            NetworkReader r = new NetworkReader(state);
            foreach (NetworkBehaviour b in Behaviours())
            {
                b.OnDeserialize(r, initial);
                foreach (FieldInfo f in NetworkWeaver.SyncVars(b.GetType()))
                {
                    object value = Serial.Read(r, f.FieldType);
                    string hook = f.GetCustomAttribute<SyncVarAttribute>().hook;
                    if (initial || string.IsNullOrEmpty(hook))
                        f.SetValue(b, value);
                    else if (!Equals(value, f.GetValue(b)))
                        Host.Invoke(Messages.Find(b.GetType(), hook), b, new[] { value });
                }
            }
        }

        // A spawn for the client at to: the registered prefab's name, or else where the client already has the
        // object (its path under the nearest spawned object above it, or from the root); the pose; whether it is
        // that client's player or it has authority; the state.
        internal void WriteSpawn(NetworkWriter w, NetworkConnection to)
        {
            Transform above = transform.parent;
            while (above != null && (above.GetComponent<NetworkIdentity>() == null || above.GetComponent<NetworkIdentity>().id == 0))
                above = above.parent;
            w.WritePackedUInt32(id);
            w.Write(prefab == null ? "" : prefab.name);
            w.WritePackedUInt32(above == null ? 0 : above.GetComponent<NetworkIdentity>().id);
            w.Write(PathFrom(above));
            w.Write(transform.position);
            w.Write(transform.rotation);
            w.Write(to.playerControllers.Any(p => p.gameObject == gameObject));
            w.Write(owner == to);
            byte[] state = State();
            w.WriteBytesAndSize(state, state.Length);
        }

        // On a client start: a spawn from the server makes the object (or finds it), registers it and activates it.
        internal static void ReadSpawn(NetworkReader r)
        {
            uint netId = r.ReadPackedUInt32();
            string prefabName = r.ReadString();
            uint above = r.ReadPackedUInt32();
            string path = r.ReadString();
            Vector3 position = r.ReadVector3();
            Quaternion rotation = r.ReadQuaternion();
            bool player = r.ReadBoolean(), authority = r.ReadBoolean();
            byte[] state = r.ReadBytesAndSize();
            NetworkIdentity ni = Find(netId);
            if (ni == null && prefabName != "")
            {
                GameObject prefab = NetworkManager.singleton == null ? null : NetworkManager.singleton.registeredPrefabs.FirstOrDefault(p => p != null && p.name == prefabName);
                ni = prefab == null ? null : Instantiate(prefab, position, rotation).GetComponent<NetworkIdentity>();
            }
            else if (ni == null)
            {
                Transform top = above == 0 ? null : Find(above)?.transform;
                IEnumerable<NetworkIdentity> candidates = top == null ? Host.Live().Select(g => g.GetComponent<NetworkIdentity>()) : top.GetComponentsInChildren<NetworkIdentity>(true);
                ni = candidates.FirstOrDefault(c => c != null && c.id == 0 && c.PathFrom(top) == path);
            }
            if (ni == null)
            {
                Debug.LogError("Failed to spawn server object " + (prefabName != "" ? prefabName : path) + " netId=" + netId);
                return;
            }
            ni.Register(netId, false);
            ni.localPlayer |= player;
            ni.clientAuthority = authority;
            ni.SetState(state, true);
            ni.gameObject.SetActive(true);
        }

        string PathFrom(Transform top)
        {
            string path = name;
            for (Transform t = transform.parent; t != top && t != null; t = t.parent)
                path = t.name + "/" + path;
            return path;
        }

        // A command or RPC on the wire: the object's net id, the behaviour's place among its behaviours, the method
        // and its arguments.
        internal static void WriteCall(NetworkWriter w, NetworkBehaviour b, string method, byte[] args)
        {
            NetworkIdentity ni = b.GetComponentInParent<NetworkIdentity>();
            w.WritePackedUInt32(ni.id);
            w.WritePackedUInt32((uint)Array.IndexOf(ni.Behaviours(), b));
            w.Write(method);
            w.WriteBytesAndSize(args, args.Length);
        }

        // Runs a call that arrived, where its object is here.
        internal static void RunCall(NetworkReader r)
        {
            NetworkIdentity ni = Find(r.ReadPackedUInt32());
            int index = (int)r.ReadPackedUInt32();
            string method = r.ReadString();
            byte[] args = r.ReadBytesAndSize();
            if (ni == null)
                return;
            NetworkBehaviour b = ni.Behaviours()[index];
            MethodInfo m = Messages.Find(b.GetType(), method);
            Host.Invoke(m, b, Serial.ReadArgs(m, args));
        }

        // The world stopped: objects spawned at run time go (keeping their net ids until they are gone at the end of
        // the frame), scene objects stay unspawned.
        internal static void ClearWorld()
        {
            foreach (NetworkIdentity ni in All())
            {
                if (!ni.sceneObject)
                {
                    if (ni != null)
                        Destroy(ni.gameObject);
                    continue;
                }
                ni.id = 0;
                ni.serverSide = ni.sceneObject = ni.localPlayer = ni.clientAuthority = false;
                ni.conn = ni.owner = null;
            }
            spawned.Clear();
        }
    }

    // Stand-in for Unity's ClientScene: the host side registers objects in a client world as its server would.
    public static class ClientScene
    {
        // Spawns go in this client world under the server's net id; localPlayer marks it as this client's player,
        // authority as an object the server gave this client authority over.
        public static void SpawnAsServer(GameObject go, uint netId, bool localPlayer = false, bool authority = false)
        {
            NetworkIdentity ni = go.GetComponent<NetworkIdentity>();
            ni.Register(netId, false);
            ni.localPlayer = localPlayer;
            ni.clientAuthority = authority;
        }
    }
}
