// Stand-in for Unity's NetworkIdentity and NetworkInstanceId: net ids of spawned objects in this process's one
// world, their owners and authority as UNet defines them. The runtime state is [NonSerialized] so an
// Instantiate copy starts unspawned.
using System;
using System.Collections.Generic;
using System.Linq;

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
            return true;
        }

        public bool RemoveClientAuthority(NetworkConnection conn)
        {
            if (!isServer || owner == null || owner != conn)
            {
                Debug.LogError("RemoveClientAuthority for " + gameObject + " refused: the connection is not its owner.");
                return false;
            }
            owner = null;
            return true;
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
                spawned.Remove(id);
        }

        // The world stopped: objects spawned at run time go, scene objects stay unspawned.
        internal static void ClearWorld()
        {
            foreach (NetworkIdentity ni in All())
            {
                if (!ni.sceneObject && ni != null)
                    Destroy(ni.gameObject);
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
