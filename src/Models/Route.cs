/*
 * Data holder for a route with its long id, label, driver name and truck code.
 */
namespace WellaTor.Models
{
    public class Route
    {
        public long routeId { get; set; }
        public string routeLabel { get; set; }
        public string driverName { get; set; }
        public string truckCode { get; set; }
    }
}
