/*
 * Plain data holder linking one rOptionId to a rating through rateId.
 */
namespace WellaTor.Models
{
    public class RatingDtl
    {
        public int rateDtlId { get; set; }
        public int rateId { get; set; }
        public int rOptionId { get; set; }
    }
}
