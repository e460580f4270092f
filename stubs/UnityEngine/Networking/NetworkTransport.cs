// Stand-in for Unity's low-level networking (LLAPI): hosts are UDP sockets on this machine, so separate processes
// talk. Datagrams carry [kind][channel][payload]; kinds 1 connect, 2 accept, 3 data, 4 disconnect. A peer is known
// by its address and port. Receive reports one event per call. Timestamps follow the frame clock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    public enum QosType { Unreliable, UnreliableSequenced, Reliable, ReliableSequenced, StateUpdate, AllCostDelivery }

    public enum NetworkEventType { DataEvent, ConnectEvent, DisconnectEvent, Nothing }

    public class ConnectionConfig
    {
        readonly List<QosType> channels = new List<QosType>();

        public byte AddChannel(QosType value)
        {
            channels.Add(value);
            return (byte)(channels.Count - 1);
        }
    }

    public class HostTopology
    {
        /// <summary>
        /// Both arguments are dropped, so the channel setup and connection limit never reach the
        /// hosts. Unity's HostTopology keeps them and enforces the limit.
        /// </summary>
        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections) { }
    }

    public static class NetworkTransport
    {
        const byte Connect_ = 1, Accept = 2, Data = 3, Disconnect_ = 4;

        class UdpHost
        {
            internal Socket socket;
            internal readonly Dictionary<int, IPEndPoint> peers = new Dictionary<int, IPEndPoint>();
            internal int nextConnection = 1;

            internal int Find(IPEndPoint ep)
            {
                foreach (var p in peers)
                    if (p.Value.Equals(ep))
                        return p.Key;
                return 0;
            }

            internal void Send(int connectionId, byte kind, int channel, byte[] payload, int size)
            {
                byte[] packet = new byte[size + 2];
                packet[0] = kind;
                packet[1] = (byte)channel;
                if (size > 0)
                    Array.Copy(payload, 0, packet, 2, size);
                socket.SendTo(packet, peers[connectionId]);
            }
        }

        struct Event
        {
            internal int host, connection, channel;
            internal NetworkEventType type;
            internal byte[] data;
        }

        static readonly List<UdpHost> hosts = new List<UdpHost>();
        static readonly Queue<Event> events = new Queue<Event>();

        static NetworkTransport()
        {
            Host.Resetting += Shutdown;
        }

        /// <summary>
        /// This body is empty, so nothing has to be called before AddHost. Unity requires Init
        /// before any other NetworkTransport call.
        /// </summary>
        public static void Init() { }

        public static void Shutdown()
        {
            foreach (UdpHost h in hosts)
                h.socket.Close();
            hosts.Clear();
            events.Clear();
        }

        // A UDP socket on all addresses, on the port or an ephemeral one; -1 when the port is taken.
        public static int AddHost(HostTopology topology, int port = 0)
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                s.Bind(new IPEndPoint(IPAddress.Any, port));
            }
            catch (SocketException)
            {
                s.Close();
                return -1;
            }
            hosts.Add(new UdpHost { socket = s });
            return hosts.Count - 1;
        }

        public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
        {
            error = 0;
            UdpHost h = hosts[hostId];
            IPAddress ip = IPAddress.TryParse(address, out IPAddress parsed) ? parsed
                : Dns.GetHostAddresses(address).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            int id = h.nextConnection++;
            h.peers[id] = new IPEndPoint(ip, port);
            // Only one connect datagram is sent, with no retry or timeout. If it is lost, no
            // ConnectEvent or DisconnectEvent ever arrives, unlike Unity, which retries and then
            // reports a disconnect.
            h.Send(id, Connect_, 0, null, 0);
            return id;
        }

        public static bool Disconnect(int hostId, int connectionId, out byte error)
        {
            UdpHost h = hostId < hosts.Count ? hosts[hostId] : null;
            error = (byte)(h != null && h.peers.ContainsKey(connectionId) ? 0 : 2);
            if (error != 0)
                return false;
            h.Send(connectionId, Disconnect_, 0, null, 0);
            h.peers.Remove(connectionId);
            return true;
        }

        public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            UdpHost h = hostId < hosts.Count ? hosts[hostId] : null;
            error = (byte)(h != null && h.peers.ContainsKey(connectionId) ? 0 : 2);
            if (error != 0)
                return false;
            // Every channel is sent as one plain UDP datagram, whatever its QosType, so nothing is
            // resent, ordered or split. Unity's reliable and sequenced channels guarantee delivery
            // or order.
            h.Send(connectionId, Data, channelId, buffer, size);
            return true;
        }

        public static NetworkEventType Receive(out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            for (int i = 0; i < hosts.Count; i++)
                Poll(i);
            hostId = connectionId = channelId = receivedSize = 0;
            error = 0;
            if (events.Count == 0)
                return NetworkEventType.Nothing;
            Event e = events.Dequeue();
            hostId = e.host;
            connectionId = e.connection;
            channelId = e.channel;
            if (e.data != null)
            {
                // A payload longer than the buffer is cut to fit and error stays 0. Unity reports
                // an error for a message too long for the buffer.
                receivedSize = Math.Min(e.data.Length, bufferSize);
                Array.Copy(e.data, buffer, receivedSize);
            }
            return e.type;
        }

        static void Poll(int hostId)
        {
            UdpHost h = hosts[hostId];
            byte[] packet = new byte[65536];
            while (h.socket.Available > 0)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try
                {
                    n = h.socket.ReceiveFrom(packet, ref from);
                }
                catch (SocketException)
                {
                    continue;
                }
                IPEndPoint ep = (IPEndPoint)from;
                int id = h.Find(ep);
                Event e = new Event { host = hostId, connection = id, channel = packet[1] };
                switch (packet[0])
                {
                    case Connect_:
                        if (id != 0)
                            continue;
                        e.connection = h.nextConnection++;
                        h.peers[e.connection] = ep;
                        h.Send(e.connection, Accept, 0, null, 0);
                        e.type = NetworkEventType.ConnectEvent;
                        break;
                    case Accept:
                        e.type = NetworkEventType.ConnectEvent;
                        break;
                    case Data:
                        e.type = NetworkEventType.DataEvent;
                        e.data = new byte[n - 2];
                        Array.Copy(packet, 2, e.data, 0, n - 2);
                        break;
                    default:
                        h.peers.Remove(id);
                        e.type = NetworkEventType.DisconnectEvent;
                        break;
                }
                if (e.connection != 0)
                    events.Enqueue(e);
            }
        }

        public static string GetConnectionInfo(int hostId, int connectionId, out int port, out ulong network, out ushort dstNode, out byte error)
        {
            network = ulong.MaxValue;
            dstNode = 0;
            port = 0;
            error = 2;
            if (hostId >= hosts.Count || !hosts[hostId].peers.TryGetValue(connectionId, out IPEndPoint ep))
                return "";
            error = 0;
            port = ep.Port;
            return "::ffff:" + ep.Address;
        }

        // Milliseconds on the frame clock: peers of this process share it.
        public static int GetNetworkTimestamp() { return (int)(Host.time * 1000); }

        // A peer in another process keeps its own clock: what it sends counts as sent this frame.
        public static int GetRemoteDelayTimeMS(int hostId, int connectionId, int remoteTime, out byte error)
        {
            error = 0;
            if (hostId < 0 || connectionId < 0 || NetworkServer.Linked(connectionId))
                return 0;
            return Math.Max(0, GetNetworkTimestamp() - remoteTime);
        }
    }
}
