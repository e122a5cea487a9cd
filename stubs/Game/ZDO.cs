// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class ZDO
{
    public ZDOID m_uid;

    private long m_owner;
    private Dictionary<int, object> m_values = new Dictionary<int, object>();

    public ZDO(ZDOID uid, long owner)
    {
        m_uid = uid;
        m_owner = owner;
    }

    public long GetOwner()
    {
        return m_owner;
    }

    public void Set(string name, int value)
    {
        Set(name.GetStableHashCode(), value);
    }

    public void Set(string name, float value)
    {
        Set(name.GetStableHashCode(), value);
    }

    public void Set(string name, long value)
    {
        Set(name.GetStableHashCode(), value);
    }

    public void Set(string name, bool value)
    {
        Set(name.GetStableHashCode(), value);
    }

    public void Set(string name, string value)
    {
        Set(name.GetStableHashCode(), value);
    }

    public void Set(int hash, int value, bool okForNotOwner = false)
    {
        m_values[hash] = value;
    }

    public void Set(int hash, float value)
    {
        m_values[hash] = value;
    }

    public void Set(int hash, long value)
    {
        m_values[hash] = value;
    }

    public void Set(int hash, bool value)
    {
        m_values[hash] = value ? 1 : 0;
    }

    public void Set(int hash, string value)
    {
        m_values[hash] = value;
    }

    public int GetInt(string name, int defaultValue = 0)
    {
        return GetInt(name.GetStableHashCode(), defaultValue);
    }

    public int GetInt(int hash, int defaultValue = 0)
    {
        object value;
        return m_values.TryGetValue(hash, out value) && value is int ? (int)value : defaultValue;
    }

    public float GetFloat(string name, float defaultValue = 0f)
    {
        return GetFloat(name.GetStableHashCode(), defaultValue);
    }

    public float GetFloat(int hash, float defaultValue = 0f)
    {
        object value;
        return m_values.TryGetValue(hash, out value) && value is float ? (float)value : defaultValue;
    }

    public long GetLong(string name, long defaultValue = 0L)
    {
        return GetLong(name.GetStableHashCode(), defaultValue);
    }

    public long GetLong(int hash, long defaultValue = 0L)
    {
        object value;
        return m_values.TryGetValue(hash, out value) && value is long ? (long)value : defaultValue;
    }

    public bool GetBool(string name, bool defaultValue = false)
    {
        return GetBool(name.GetStableHashCode(), defaultValue);
    }

    public bool GetBool(int hash, bool defaultValue = false)
    {
        object value;
        return m_values.TryGetValue(hash, out value) && value is int ? (int)value != 0 : defaultValue;
    }

    public string GetString(string name, string defaultValue = "")
    {
        return GetString(name.GetStableHashCode(), defaultValue);
    }

    public string GetString(int hash, string defaultValue = "")
    {
        object value;
        return m_values.TryGetValue(hash, out value) && value is string ? (string)value : defaultValue;
    }
}
