/*
 * Plain data holder of strings only; occupied is text, not a bool.
 */
namespace WellaTor.Models
{
    public class AppointmentHours
    {
        public string tmHour { get; set; }
        public string occupied { get; set; }
        public string rowColor { get; set; }
    }
}
