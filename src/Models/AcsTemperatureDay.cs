/*
 * Plain data holder with no logic: two float readings plus date, day and month parts, all stored
 * as strings, dayNum included.
 */
namespace WellaTor.Models
{
    public class AcsTemperatureDay
    {
        public int acsCtlEMpId { get; set; }
        public float firstTemperature { get; set; }
        public float lastTemperature { get; set; }
        public string date { get; set; }
        public string dayName { get; set; }
        public string monName { get; set; }
        public string dayNum { get; set; }
    }
}
