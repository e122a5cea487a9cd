// Stand-in for the ServerSync library, written from this plug-in's calls.
namespace ServerSync
{
    public class ConfigSync
    {
    }
}
