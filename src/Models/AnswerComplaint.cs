/*
 * Plain data holder of strings only; complaintId is text, not a number.
 */
namespace WellaTor.Models
{
    public class AnswerComplaint
    {
        public string complaintId { get; set; }
        public string reasonDescription { get; set; }
        public string comments { get; set; }
        public string status { get; set; }
    }
}
