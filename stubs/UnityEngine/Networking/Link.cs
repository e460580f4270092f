// Stand-in for UNet's connection between processes: a TCP connection on this machine that carries the stand-in's
// packets in order, what one frame sent in one piece (as UNet sends a frame's messages together). A thread takes in
// what arrives; the world handles it on its next frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    // What crosses between a server and a client start: each packet begins with its kind.
    enum Packet : short { Message, Scene, Ready, Spawn, Destroy, State, Rpc, RawRpc, Command, Authority, LobbyReady }

    sealed class Link
    {
        readonly TcpClient tcp;
        readonly NetworkStream stream;
        readonly ConcurrentQueue<byte[][]> inbox = new ConcurrentQueue<byte[][]>();
        readonly Queue<byte[]> taken = new Queue<byte[]>();
        readonly MemoryStream outbox = new MemoryStream();
        volatile bool ended;

        internal Link(TcpClient tcp)
        {
            this.tcp = tcp;
            tcp.NoDelay = true;
            stream = tcp.GetStream();
            address = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address.ToString();
            new Thread(Read) { IsBackground = true }.Start();
        }

        internal readonly string address;

        // The other end closed (or this one did), and everything that came before has been taken.
        internal bool closed { get { return ended && inbox.IsEmpty && taken.Count == 0; } }

        // Each frame's piece, as its packets.
        void Read()
        {
            try
            {
                BinaryReader r = new BinaryReader(stream);
                while (true)
                {
                    BinaryReader frame = new BinaryReader(new MemoryStream(r.ReadBytes(r.ReadInt32())));
                    List<byte[]> packets = new List<byte[]>();
                    while (frame.BaseStream.Position < frame.BaseStream.Length)
                        packets.Add(frame.ReadBytes(frame.ReadInt32()));
                    inbox.Enqueue(packets.ToArray());
                }
            }
            catch (Exception)
            {
            }
            ended = true;
        }

        // A packet of that kind; write adds its content.
        internal void Send(Packet kind, Action<NetworkWriter> write)
        {
            NetworkWriter w = new NetworkWriter();
            w.Write((short)kind);
            write(w);
            byte[] data = w.ToArray();
            outbox.Write(BitConverter.GetBytes(data.Length));
            outbox.Write(data);
        }

        // At the end of a frame: what it sent goes.
        internal void Flush()
        {
            if (outbox.Length == 0)
                return;
            byte[] frame = outbox.ToArray();
            outbox.SetLength(0);
            try
            {
                stream.Write(BitConverter.GetBytes(frame.Length));
                stream.Write(frame);
            }
            catch (Exception)
            {
                ended = true;
            }
        }

        // A message of the game's: its type, then its bytes.
        internal static void WriteMessage(NetworkWriter w, short msgType, MessageBase msg)
        {
            byte[] data = msg.ToBytes();
            w.Write(msgType);
            w.WriteBytesAndSize(data, data.Length);
        }

        internal bool Receive(out Packet kind, out NetworkReader packet)
        {
            kind = 0;
            packet = null;
            if (taken.Count == 0 && inbox.TryDequeue(out byte[][] frame))
                foreach (byte[] p in frame)
                    taken.Enqueue(p);
            if (taken.Count == 0)
                return false;
            byte[] data = taken.Dequeue();
            packet = new NetworkReader(data);
            kind = (Packet)packet.ReadInt16();
            return true;
        }

        // What was sent still arrives before the end.
        internal void Close()
        {
            Flush();
            ended = true;
            try
            {
                tcp.Client.Shutdown(SocketShutdown.Send);
            }
            catch (Exception)
            {
            }
            tcp.Close();
        }
    }
}
