/*
 * Plain data holder with no logic; totalPayment is a double and status is an int, and dishID,
 * sendToID and drinkID are plain int ids that link to no objects here.
 */
namespace WellaTor.Models
{
    public class DinnerOrder
    {
        public int dinnerHdrID { get; set; }
        public int employeeID { get; set; }
        public double totalPayment { get; set; }
        public bool checkUser { get; set; }
        public string horario { get; set; }
        public int status { get; set; }
        public int dishID { get; set; }
        public int sendToID { get; set; }
        public int drinkID { get; set; }
        public string createdBy { get; set; }
        public string dishName { get; set; }
        public string srcIma { get; set; }
    }
}
