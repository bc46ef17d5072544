/*
 * Data holder for a request record tracking who created, attended and closed it and when, with
 * status, type and item id; every date is a plain string, so parsing is left to callers.
 */
namespace WellaTor.Models
{
    public class RhRequests
    {
        public int rhRequestID { get; set; }
        public string attenderID { get; set; }
        public string closerID { get; set; }
        public string creationDate { get; set; }
        public string createdBy { get; set; }
        public string attendedDate { get; set; }
        public string closedDate { get; set; }
        public string status { get; set; }
        public string requestType { get; set; }
        public string rhItemId { get; set; }
    }
}
