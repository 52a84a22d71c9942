// Stand-in for the game's ZPackage (not the real game): a real little-endian binary package over a MemoryStream, used
// for inventory, player and item data.
using System;
using System.IO;
using System.Text;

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

    public void Write(bool data) => m_writer.Write(data);
    public void Write(ushort data) => m_writer.Write(data);
    public void Write(int data) => m_writer.Write(data);
    public void Write(long data) => m_writer.Write(data);
    public void Write(float data) => m_writer.Write(data);
    public void Write(string data) => m_writer.Write(data ?? "");
    public void Write(Vector2i v2) { m_writer.Write(v2.x); m_writer.Write(v2.y); }

    public bool ReadBool() => m_reader.ReadBoolean();
    public ushort ReadUShort() => m_reader.ReadUInt16();
    public int ReadInt() => m_reader.ReadInt32();
    public long ReadLong() => m_reader.ReadInt64();
    public float ReadSingle() => m_reader.ReadSingle();
    public string ReadString() => m_reader.ReadString();
    public Vector2i ReadVector2i() { int x = ReadInt(); return new Vector2i(x, ReadInt()); }

    public byte[] GetArray() { m_writer.Flush(); return m_stream.ToArray(); }
    public string GetBase64() => Convert.ToBase64String(GetArray());
}
