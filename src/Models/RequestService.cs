/*
 * Data holder for an employee's service request, placing it by year, week, day number and hour,
 * with a status and a date string.
 */
namespace WellaTor.Models
{
    public class RequestService
    {
        public string serviceType { get; set; }
        public int employeeNum { get; set; }
        public int year { get; set; }
        public int week { get; set; }
        public int numDay { get; set; }
        public string hour { get; set; }
        public string status { get; set; }
        public string dateStr { get; set; }
    }
}
