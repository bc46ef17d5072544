/*
 * Plain data holder: day, week and year numbers, plus a rowColor string and the date as unparsed
 * text.
 */
namespace WellaTor.Models
{
    public class AppointmentDay
    {
        public int numDay { get; set; }
        public string strDay { get; set; }
        public int week { get; set; }
        public int year { get; set; }
        public string date { get; set; }
        public string rowColor { get; set; }
    }
}
