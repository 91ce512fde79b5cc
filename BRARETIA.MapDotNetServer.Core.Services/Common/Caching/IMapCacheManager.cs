using BRARETIA.MapDotNetServer.Common.Maps;

namespace BRARETIA.MapDotNetServer.Common.Caching
{
    /// <summary>
    /// A store of serialized map responses keyed by their serialized requests.
    /// </summary>
    public interface IMapCacheManager
    {
        string ReadFromCache(string serializedMapRequest, string cacheName);

        void WriteToCache(string serializedMapRequest, MapRequest mapRequest, string serializedMapResponse, string cacheName);

        bool SetConfig(object configObj);
    }
}
