// Stand-in for the Unity engine, written from this plug-in's calls.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly bool m_valid;

        internal Scene(bool valid)
        {
            m_valid = valid;
        }

        public bool IsValid()
        {
            return m_valid;
        }
    }
}
