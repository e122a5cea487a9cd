// Stand-in for the game's own classes, written from this plug-in's calls.
namespace SoftReferenceableAssets
{
    public struct SoftReference<T> where T : UnityEngine.Object
    {
        public T Asset;

        public bool IsValid
        {
            get { return Asset != null; }
        }

        public string name
        {
            get { return Asset != null ? Asset.name : ""; }
        }

        public SoftReference(T asset)
        {
            Asset = asset;
        }

        public void Load()
        {
        }

        public void Release()
        {
        }
    }
}
