/*
 * Data holder for a complaint naming the vehicle, route, reason, dinner and plant by id, with
 * comments, author, posting date and dinner type.
 */
namespace WellaTor.Models
{
    public class ServiceComplaint
    {
        public long vehicleId { get; set; }
        public long routeId { get; set; }
        public int reasonId { get; set; }
        public int dinnerId { get; set; }
        public int plantId { get; set; }
        public string comments { get; set; }
        public string createdBy { get; set; }
        public string postedDate { get; set; }
        public string typeDinner { get; set; }
    }
}
