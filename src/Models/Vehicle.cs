/*
 * Data holder for a vehicle with long ids for itself and its tracker, plus its plates.
 */
namespace WellaTor.Models
{
    public class Vehicle
    {
        public long vehicleId { get; set; }
        public string plates { get; set; }
        public long trackerId { get; set; }
    }
}
