using System.Runtime.Caching;

namespace Core
{
    /// <summary>
    /// Process-wide cache: an item stays under its key until the process ends; a missing key gives null.
    /// </summary>
    public class WCFCache
    {
        public static readonly WCFCache Current = new WCFCache();

        public object this[string key]
        {
            get { return MemoryCache.Default[key]; }
            set { MemoryCache.Default[key] = value; }
        }
    }
}
