// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;

public class ZDOMan
{
    private static ZDOMan m_instance = new ZDOMan();

    private Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();
    private uint m_nextUid = 1;

    public static ZDOMan instance
    {
        get { return m_instance; }
    }

    public ZDO CreateNewZDO(long owner)
    {
        ZDOID id = new ZDOID(owner, m_nextUid++);
        ZDO zdo = new ZDO(id, owner);
        m_objectsByID[id] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id)
    {
        ZDO zdo;
        return m_objectsByID.TryGetValue(id, out zdo) ? zdo : null;
    }
}
