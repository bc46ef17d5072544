/*
 * Plain data holder; thumbsUp and thumbsDown are ints, and action is free text.
 */
namespace WellaTor.Models
{
    public class NewsAction
    {
        public int newsId { get; set; }
        public string action { get; set; }
        public string user { get; set; }
        public int thumbsUp { get; set; }
        public int thumbsDown { get; set; }
    }
}
