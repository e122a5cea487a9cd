// Stand-in for the game's own classes, written from this plug-in's calls.
using System;

public struct ZDOID : IEquatable<ZDOID>
{
    public long UserID;
    public uint ID;

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public bool Equals(ZDOID other)
    {
        return UserID == other.UserID && ID == other.ID;
    }

    public override bool Equals(object obj)
    {
        return obj is ZDOID && Equals((ZDOID)obj);
    }

    public override int GetHashCode()
    {
        return UserID.GetHashCode() ^ ID.GetHashCode();
    }

    public override string ToString()
    {
        return UserID.ToString() + ":" + ID.ToString();
    }
}
