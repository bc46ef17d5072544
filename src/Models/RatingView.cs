/*
 * Data holder for one rating with its score, comment, service type, request header id and creator,
 * plus its RatingDtl rows in ratingDtl.
 */
using System.Collections.Generic;

namespace WellaTor.Models
{
    public class RatingView
    {
        public int rateId { get; set; }
        public int rating { get; set; }
        public string serviceType { get; set; }
        public string comment { get; set; }
        public int reqHdrId { get; set; }
        public string createdBy { get; set; }
        public List<RatingDtl> ratingDtl { get; set; }
    }
}
