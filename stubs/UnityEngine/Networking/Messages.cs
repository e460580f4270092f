// Stand-in for Unity's UNet messages: MessageBase, NetworkMessage, NetworkWriter and NetworkReader over byte
// buffers. GameObjects cross as net ids. A message without its own Serialize writes its public fields, as the
// weaver would; the same field writer carries the arguments of commands and RPCs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { Serial.WriteFields(writer, GetType(), this); }
        public virtual void Deserialize(NetworkReader reader) { Serial.ReadFields(reader, GetType(), this); }

        internal byte[] ToBytes()
        {
            NetworkWriter w = new NetworkWriter();
            Serialize(w);
            return w.ToArray();
        }
    }

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            TMsg msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }

        // Runs the handler registered for the message type, as a peer does when the bytes arrive.
        internal static void Handle(Dictionary<short, NetworkMessageDelegate> handlers, short msgType, byte[] data, NetworkConnection conn)
        {
            if (!handlers.TryGetValue(msgType, out NetworkMessageDelegate handler))
            {
                Debug.LogError("Unknown message ID " + msgType + " connId:" + (conn == null ? -1 : conn.connectionId));
                return;
            }
            handler(new NetworkMessage { msgType = msgType, conn = conn, reader = new NetworkReader(data) });
        }
    }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter w;

        public NetworkWriter() { w = new BinaryWriter(stream, Encoding.UTF8); }

        public void Write(short value) { w.Write(value); }
        public void Write(int value) { w.Write(value); }
        public void Write(float value) { w.Write(value); }
        public void Write(bool value) { w.Write(value); }
        public void Write(string value) { w.Write(value ?? ""); }
        public void Write(Vector3 value) { w.Write(value.x); w.Write(value.y); w.Write(value.z); }
        public void Write(Quaternion value) { w.Write(value.x); w.Write(value.y); w.Write(value.z); w.Write(value.w); }
        public void Write(NetworkInstanceId value) { WritePackedUInt32(value.Value); }

        /// <summary>
        /// An object without a NetworkIdentity is written as net id 0 with no log here, while UNet
        /// also logs a warning for it.
        /// </summary>
        public void Write(GameObject value)
        {
            NetworkIdentity id = value == null ? null : value.GetComponent<NetworkIdentity>();
            WritePackedUInt32(id == null ? 0 : id.netId.Value);
        }

        // UNet's variable-length unsigned integer: 1 byte up to 240, then 2, 3, 4 or 5 bytes.
        public void WritePackedUInt32(uint value)
        {
            if (value <= 240)
                w.Write((byte)value);
            else if (value <= 2287)
            {
                w.Write((byte)((value - 240) / 256 + 241));
                w.Write((byte)((value - 240) % 256));
            }
            else if (value <= 67823)
            {
                w.Write((byte)249);
                w.Write((byte)((value - 2288) / 256));
                w.Write((byte)((value - 2288) % 256));
            }
            else if (value <= 16777215)
            {
                w.Write((byte)250);
                w.Write((byte)value);
                w.Write((byte)(value >> 8));
                w.Write((byte)(value >> 16));
            }
            else
            {
                w.Write((byte)251);
                w.Write(value);
            }
        }

        /// <summary>
        /// Here the size is packed, and a null buffer throws from BinaryWriter. UNet writes a
        /// ushort size instead, writes 0 for a null or empty buffer, and refuses a buffer over 64K
        /// bytes with an error.
        /// </summary>
        public void WriteBytesAndSize(byte[] buffer, int count)
        {
            WritePackedUInt32((uint)count);
            w.Write(buffer, 0, count);
        }

        public byte[] ToArray()
        {
            w.Flush();
            return stream.ToArray();
        }
    }

    public class NetworkReader
    {
        readonly BinaryReader r;

        /// <summary>
        /// Reading past the end of the buffer throws EndOfStreamException from BinaryReader here,
        /// where UNet throws IndexOutOfRangeException.
        /// </summary>
        public NetworkReader(byte[] buffer) { r = new BinaryReader(new MemoryStream(buffer), Encoding.UTF8); }

        public short ReadInt16() { return r.ReadInt16(); }
        public int ReadInt32() { return r.ReadInt32(); }
        public float ReadSingle() { return r.ReadSingle(); }
        public bool ReadBoolean() { return r.ReadBoolean(); }
        public string ReadString() { return r.ReadString(); }
        public Vector3 ReadVector3() { return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }
        public Quaternion ReadQuaternion() { return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }
        public byte[] ReadBytesAndSize() { return r.ReadBytes((int)ReadPackedUInt32()); }
        public NetworkInstanceId ReadNetworkId() { return new NetworkInstanceId(ReadPackedUInt32()); }

        // The object with that net id in this world, or null where it is not spawned.
        public GameObject ReadGameObject()
        {
            NetworkIdentity id = NetworkIdentity.Find(ReadPackedUInt32());
            return id == null ? null : id.gameObject;
        }

        public uint ReadPackedUInt32()
        {
            byte a0 = r.ReadByte();
            if (a0 < 241)
                return a0;
            byte a1 = r.ReadByte();
            if (a0 <= 248)
                return 240 + 256u * (uint)(a0 - 241) + a1;
            byte a2 = r.ReadByte();
            if (a0 == 249)
                return 2288 + 256u * a1 + a2;
            if (a0 == 250)
                return a1 | (uint)a2 << 8 | (uint)r.ReadByte() << 16;
            return a1 | (uint)a2 << 8 | (uint)r.ReadByte() << 16 | (uint)r.ReadByte() << 24;
        }
    }

    // The weaver's serializer: values by their declared type; structs and classes as their public fields.
    static class Serial
    {
        const BindingFlags Public = BindingFlags.Public | BindingFlags.Instance;

        internal static void WriteFields(NetworkWriter w, Type t, object target)
        {
            foreach (FieldInfo f in t.GetFields(Public))
                Write(w, f.FieldType, f.GetValue(target));
        }

        internal static void ReadFields(NetworkReader r, Type t, object target)
        {
            foreach (FieldInfo f in t.GetFields(Public))
                f.SetValue(target, Read(r, f.FieldType));
        }

        internal static void Write(NetworkWriter w, Type t, object v)
        {
            if (t == typeof(int) || t.IsEnum) w.Write(Convert.ToInt32(v));
            else if (t == typeof(uint)) w.WritePackedUInt32((uint)v);
            else if (t == typeof(short)) w.Write((short)v);
            else if (t == typeof(float)) w.Write((float)v);
            else if (t == typeof(bool)) w.Write((bool)v);
            else if (t == typeof(string)) w.Write((string)v);
            else if (t == typeof(NetworkInstanceId)) w.Write((NetworkInstanceId)v);
            else if (t == typeof(GameObject)) w.Write((GameObject)v);
            else if (typeof(Component).IsAssignableFrom(t))
            {
                Component c = (Component)v;
                w.Write(c == null ? null : c.gameObject);
            }
            else if (t.IsArray)
            {
                Array a = (Array)v;
                w.WritePackedUInt32(a == null ? 0 : (uint)a.Length + 1);
                for (int i = 0; a != null && i < a.Length; i++)
                    Write(w, t.GetElementType(), a.GetValue(i));
            }
            else
            {
                if (!t.IsValueType)
                {
                    w.Write(v != null);
                    if (v == null)
                        return;
                }
                WriteFields(w, t, v);
            }
        }

        internal static object Read(NetworkReader r, Type t)
        {
            if (t.IsEnum) return Enum.ToObject(t, r.ReadInt32());
            if (t == typeof(int)) return r.ReadInt32();
            if (t == typeof(uint)) return r.ReadPackedUInt32();
            if (t == typeof(short)) return r.ReadInt16();
            if (t == typeof(float)) return r.ReadSingle();
            if (t == typeof(bool)) return r.ReadBoolean();
            if (t == typeof(string)) return r.ReadString();
            if (t == typeof(NetworkInstanceId)) return r.ReadNetworkId();
            if (t == typeof(GameObject)) return r.ReadGameObject();
            if (typeof(Component).IsAssignableFrom(t))
            {
                GameObject g = r.ReadGameObject();
                return g == null ? null : g.GetComponent(t);
            }
            if (t.IsArray)
            {
                uint n = r.ReadPackedUInt32();
                if (n == 0)
                    return null;
                Array a = Array.CreateInstance(t.GetElementType(), n - 1);
                for (int i = 0; i < a.Length; i++)
                    a.SetValue(Read(r, t.GetElementType()), i);
                return a;
            }
            if (!t.IsValueType && !r.ReadBoolean())
                return null;
            object v = Activator.CreateInstance(t, true);
            ReadFields(r, t, v);
            return v;
        }

        // The arguments of a command or RPC as they cross the wire, and back.
        internal static byte[] WriteArgs(MethodInfo m, object[] args)
        {
            NetworkWriter w = new NetworkWriter();
            ParameterInfo[] ps = m.GetParameters();
            for (int i = 0; i < ps.Length; i++)
                Write(w, ps[i].ParameterType, args[i]);
            return w.ToArray();
        }

        internal static object[] ReadArgs(MethodInfo m, byte[] data)
        {
            NetworkReader r = new NetworkReader(data);
            ParameterInfo[] ps = m.GetParameters();
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
                args[i] = Read(r, ps[i].ParameterType);
            return args;
        }
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    // A message with no content (the namespace is imported by the game).
    public class EmptyMessage : MessageBase
    {
        public override void Serialize(NetworkWriter writer) { }
        public override void Deserialize(NetworkReader reader) { }
    }
}
