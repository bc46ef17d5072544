/*
 * Data holder for a reason with its id, description, status and who created and updated it and
 * when; the dates are plain strings.
 */
namespace WellaTor.Models
{
    public class Reasons
    {
        public int reasonId { get; set; }
        public string reasonDescription { get; set; }
        public string createdOn { get; set; }
        public string createdBy { get; set; }
        public string updatedOn { get; set; }
        public string updatedBy { get; set; }
        public string status { get; set; }
    }
}
