/*
 * Plain data holder with no logic; hdrId is an int with the same name and type as a field of
 * AcsQuestionHdr, and createdOn stays an unparsed string.
 */
namespace WellaTor.Models
{
    public class AcsQuestionDtl
    {
        public int dtlId { get; set; }
        public int hdrId { get; set; }
        public int questionId { get; set; }
        public float questionResp { get; set; }
        public float questionValue { get; set; }
        public string questionComment { get; set; }
        public string status { get; set; }
        public string createdOn { get; set; }
    }
}
