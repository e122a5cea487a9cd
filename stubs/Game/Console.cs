// Stand-in for the game's own classes, written from this plug-in's calls.
public class Console : Terminal
{
    private static Console m_instance;

    public static Console instance
    {
        get { return m_instance; }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_instance = this;
    }

    /// <summary>The stand-in has no console window on screen.</summary>
    public static bool IsVisible()
    {
        return false;
    }

    public bool IsCheatsEnabled()
    {
        return m_cheat;
    }

    public void Print(string text)
    {
        AddString(text);
    }
}
