// Stand-in for the game's ZPackage (not the real game): a real little-endian binary package over a MemoryStream, used
// for inventory, player and RPC data; byte arrays and packages are written with an int length prefix.
using System;
using System.IO;
using System.Text;
using UnityEngine;

public partial class ZPackage
{
    private MemoryStream m_stream = new MemoryStream();
    private BinaryWriter m_writer;
    private BinaryReader m_reader;

    public ZPackage() { Init(); }
    public ZPackage(byte[] data) { Init(); Load(data); }
    public ZPackage(string base64String) { Init(); if (!string.IsNullOrEmpty(base64String)) Load(Convert.FromBase64String(base64String)); }

    private void Init()
    {
        m_writer = new BinaryWriter(m_stream, Encoding.UTF8, true);
        m_reader = new BinaryReader(m_stream, Encoding.UTF8, true);
    }

    public void Load(byte[] data)
    {
        Clear();
        if (data != null) m_stream.Write(data, 0, data.Length);
        m_stream.Position = 0;
    }

    public void Clear()
    {
        m_writer.Flush();
        m_stream.SetLength(0);
        m_stream.Position = 0;
    }

    public void Write(ZPackage pkg) => Write(pkg.GetArray());
    public void Write(byte[] array)
    {
        array ??= new byte[0];
        m_writer.Write(array.Length);
        m_writer.Write(array);
    }
    public void Write(byte data) => m_writer.Write(data);
    public void Write(bool data) => m_writer.Write(data);
    public void Write(ushort data) => m_writer.Write(data);
    public void Write(int data) => m_writer.Write(data);
    public void Write(uint data) => m_writer.Write(data);
    public void Write(long data) => m_writer.Write(data);
    public void Write(ulong data) => m_writer.Write(data);
    public void Write(float data) => m_writer.Write(data);
    public void Write(double data) => m_writer.Write(data);
    public void Write(string data) => m_writer.Write(data ?? "");
    public void Write(ZDOID id) { m_writer.Write(id.UserID); m_writer.Write(id.ID); }
    public void Write(Vector3 v3) { m_writer.Write(v3.x); m_writer.Write(v3.y); m_writer.Write(v3.z); }
    public void Write(Vector2i v2) { m_writer.Write(v2.x); m_writer.Write(v2.y); }
    public void Write(Quaternion q) { m_writer.Write(q.x); m_writer.Write(q.y); m_writer.Write(q.z); m_writer.Write(q.w); }

    public ZPackage ReadPackage() => new ZPackage(ReadByteArray());
    public byte[] ReadByteArray() => m_reader.ReadBytes(m_reader.ReadInt32());
    public byte ReadByte() => m_reader.ReadByte();
    public bool ReadBool() => m_reader.ReadBoolean();
    public ushort ReadUShort() => m_reader.ReadUInt16();
    public int ReadInt() => m_reader.ReadInt32();
    public uint ReadUInt() => m_reader.ReadUInt32();
    public long ReadLong() => m_reader.ReadInt64();
    public ulong ReadULong() => m_reader.ReadUInt64();
    public float ReadSingle() => m_reader.ReadSingle();
    public double ReadDouble() => m_reader.ReadDouble();
    public string ReadString() => m_reader.ReadString();
    public ZDOID ReadZDOID() { long user = m_reader.ReadInt64(); return new ZDOID(user, m_reader.ReadUInt32()); }
    public Vector3 ReadVector3() { float x = ReadSingle(), y = ReadSingle(), z = ReadSingle(); return new Vector3(x, y, z); }
    public Vector2i ReadVector2i() { int x = ReadInt(); return new Vector2i(x, ReadInt()); }
    public Quaternion ReadQuaternion() { float x = ReadSingle(), y = ReadSingle(), z = ReadSingle(), w = ReadSingle(); return new Quaternion(x, y, z, w); }

    public int Size() { m_writer.Flush(); return (int)m_stream.Length; }
    public int GetPos() => (int)m_stream.Position;
    public void SetPos(int pos) { m_writer.Flush(); m_stream.Position = pos; }
    public byte[] GetArray() { m_writer.Flush(); return m_stream.ToArray(); }
    public string GetBase64() => Convert.ToBase64String(GetArray());
}
