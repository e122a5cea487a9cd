// Stand-in for the Unity engine, written from this plug-in's calls.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Null = 4,
        OpenGLCore = 17
    }

    public enum BlendMode
    {
        Zero = 0,
        One = 1
    }

    public enum RenderQueue
    {
        AlphaTest = 2450,
        Transparent = 3000
    }

    public struct LocalKeyword
    {
        internal LocalKeyword(string name, bool valid)
        {
            this.name = name;
            isValid = valid;
        }

        public string name { get; private set; }

        public bool isValid { get; private set; }
    }

    // The keywords a shader declares; a blank shader declares none.
    public class LocalKeywordSpace
    {
        internal readonly HashSet<string> m_declared = new HashSet<string>();

        public LocalKeyword FindKeyword(string name)
        {
            return new LocalKeyword(name, m_declared.Contains(name));
        }
    }
}
