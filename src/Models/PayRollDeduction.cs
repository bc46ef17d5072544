/*
 * Plain data holder with no logic; isPaid is an int rather than a bool, the three dates stay
 * unparsed strings, and PayRollDeductionGroup collects these objects.
 */
namespace WellaTor.Models
{
    public class PayRollDeduction
    {
        public int payRollDeductionId { get; set; }
        public float totalDeduction { get; set; }
        public int week { get; set; }
        public int year { get; set; }
        public int isPaid { get; set; }
        public string deductionName { get; set; }
        public string fromDate { get; set; }
        public string toDate { get; set; }
        public string paidDate { get; set; }
        public bool hasDetail { get; set; }
    }
}
