// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.IO;
using UnityEngine;

public class ZPackage
{
    private MemoryStream m_stream = new MemoryStream();
    private BinaryWriter m_writer;
    private BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public ZPackage(string base64String)
        : this()
    {
        if (!string.IsNullOrEmpty(base64String))
        {
            byte[] data = Convert.FromBase64String(base64String);
            m_stream.Write(data, 0, data.Length);
            m_stream.Position = 0L;
        }
    }

    public void Write(int data)
    {
        m_writer.Write(data);
    }

    public void Write(long data)
    {
        m_writer.Write(data);
    }

    public void Write(float data)
    {
        m_writer.Write(data);
    }

    public void Write(bool data)
    {
        m_writer.Write(data);
    }

    public void Write(string data)
    {
        m_writer.Write(data ?? string.Empty);
    }

    public int ReadInt()
    {
        return m_reader.ReadInt32();
    }

    public long ReadLong()
    {
        return m_reader.ReadInt64();
    }

    public float ReadSingle()
    {
        return m_reader.ReadSingle();
    }

    public bool ReadBool()
    {
        return m_reader.ReadBoolean();
    }

    public string ReadString()
    {
        return m_reader.ReadString();
    }

    public void SetPos(int pos)
    {
        m_stream.Position = pos;
    }

    public string GetBase64()
    {
        return Convert.ToBase64String(m_stream.ToArray());
    }
}
