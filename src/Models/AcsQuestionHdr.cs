/*
 * Plain data holder with no logic; numeric values use int and float, while questionaryDate and
 * createdOn stay unparsed strings. AcsQuestionary pairs one of these with a list of
 * AcsQuestionDtl.
 */
namespace WellaTor.Models
{
    public class AcsQuestionHdr
    {
        public int hdrId { get; set; }
        public string empType { get; set; }
        public int intExt { get; set; }
        public int empNumber { get; set; }
        public string questionaryDate { get; set; }
        public int questionaryNum { get; set; }
        public float questionaryCal { get; set; }
        public string comments { get; set; }
        public string status { get; set; }
        public string createdOn { get; set; }
        public float temperature { get; set; }
        public string questionaryName { get; set; }
        public int acsCtlEmpId { get; set; }
    }
}
