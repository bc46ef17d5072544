/*
 * Plain data holder; employeeNum is a string, and createdOn is unparsed text.
 */
namespace WellaTor.Models
{
    public class NavigationApp
    {
        public int navigationId { get; set; }
        public string employeeNum { get; set; }
        public string module { get; set; }
        public string createdOn { get; set; }
    }
}
