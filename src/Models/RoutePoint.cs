/*
 * One coordinate of a route, tied to Route by the shared long routeId, stored as double latitude
 * and longitude.
 */
namespace WellaTor.Models
{
    public class RoutePoint
    {
        public int routePointId { get; set; }
        public long routeId { get; set; }
        public double lat { get; set; }
        public double lng { get; set; }
    }
}
