/*
 * Plain data holder with no logic; status is an int with a separate statDesc string,
 * consolidationValue is a float, and requestDate stays unparsed text.
 */
namespace WellaTor.Models
{
    public class PayRollFoodDeduction
    {
        public int consHdrId { get; set; }
        public string employeeNumber { get; set; }
        public int consWeek { get; set; }
        public int consYear { get; set; }
        public int status { get; set; }
        public string statDesc { get; set; }
        public string dish { get; set; }
        public float consolidationValue { get; set; }
        public string requestDate { get; set; }
    }
}
