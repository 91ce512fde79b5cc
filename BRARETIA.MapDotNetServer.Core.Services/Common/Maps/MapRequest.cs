/*
 * A map request, which carries the map to render and its ID.
 */
namespace BRARETIA.MapDotNetServer.Common.Maps
{
    public class MapRequest
    {
        public Map Map { get; set; }
    }

    public class Map
    {
        public string ID { get; set; }
    }
}
