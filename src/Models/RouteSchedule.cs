/*
 * Data holder for a route's label, point, begin string, driver and truck, plus an itemVisible
 * flag.
 */
namespace WellaTor.Models
{
    public class RouteSchedule
    {
        public string routeLabel { get; set; }
        public string point { get; set; }
        public string begin { get; set; }
        public string driverName { get; set; }
        public string truckCode { get; set; }
        public bool itemVisible { get; set; }

        /// <summary>
        /// Sets itemVisible to false, the same as the bool default, so each new instance starts
        /// with it off.
        /// </summary>
        public RouteSchedule()
        {
            this.itemVisible = false;
        }
    }
}
