/*
 * Data holder for an employee's route, shift and vehicle choice, with every id kept as a string.
 */
namespace WellaTor.Models
{
    public class TPrefrence
    {
        public string routeId { get; set; }
        public string shiftId { get; set; }
        public string vehicleId { get; set; }
        public string employeeNum { get; set; }
    }
}
