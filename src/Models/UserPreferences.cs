/*
 * Data holder for one preference row of an employee, grouped by preferenceGroup and
 * preferenceClass with two values, an attribute and a status; even the primary flag is a string.
 */
namespace WellaTor.Models
{
    public class UserPreferences
    {
        public string userPrefId { get; set; }
        public string preferenceGroup { get; set; }
        public string preferenceClass { get; set; }
        public string preferenceIsPrimary { get; set; }
        public string value1 { get; set; }
        public string value2 { get; set; }
        public string attribute1 { get; set; }
        public string status { get; set; }
        public string empId { get; set; }
    }
}
