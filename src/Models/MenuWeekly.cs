/*
 * Plain data holder of three strings: a weekday, a dish and a dish type.
 */
namespace WellaTor.Models
{
    public class MenuWeekly
    {
        public string weekDay { get; set; }
        public string dish { get; set; }
        public string dishType { get; set; }
    }
}
