/*
 * Data holder tying a route to a vehicle with driver, truck number and description; unlike Route
 * and Vehicle, both ids here are strings.
 */
namespace WellaTor.Models
{
    public class RouteVehicleConfig
    {
        public string routeLabel { get; set; }
        public string routeId { get; set; }
        public string vehicleId { get; set; }
        public string driverName { get; set; }
        public string truckNum { get; set; }
        public string description { get; set; }
    }
}
