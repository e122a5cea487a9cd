// Stand-in for the game's own classes, written from this plug-in's calls.
public class ZNetPeer
{
    public ISocket m_socket;
}
