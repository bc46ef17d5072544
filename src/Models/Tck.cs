/*
 * Data holder for a truck's state: truck, route and device codes, driver, capacity against an
 * actual count, shift, address and a message. Its position uses float lat and lng, while
 * RoutePoint uses double, so copying from RoutePoint into Tck loses precision.
 */
namespace WellaTor.Models
{
    public class Tck
    {
        public int tckId { get; set; }
        public string truckCode { get; set; }
        public string driveName { get; set; }
        public string routeCode { get; set; }
        public string deviceCode { get; set; }
        public int capacity { get; set; }
        public int actual { get; set; }
        public string shift { get; set; }
        public float lat { get; set; }
        public float lng { get; set; }
        public string address { get; set; }
        public string msg { get; set; }
    }
}
