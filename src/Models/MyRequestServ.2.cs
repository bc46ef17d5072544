namespace WellaTor.Models
{
    public class MyRequestServ
    {
        public int requestID { get; set; }
        public string requestType { get; set; }
        public string assignedDate { get; set; }
        public string requestStatus { get; set; }
        /// <summary>
        /// The display colour is supplied per request.
        /// </summary>
        public string colorToShow { get; set; }
        public string description { get; set; }
    }
}
