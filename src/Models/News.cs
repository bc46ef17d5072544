/*
 * Plain data holder with no logic. numViews and newsLikes are int counters, and hasLikeIt is an
 * int while showPriority and showLikeIt are bools. clasificationId and clasificationDesc match
 * fields of Clasification.
 */
namespace WellaTor.Models
{
    public class News
    {
        public int newsId { get; set; }
        public string title { get; set; }
        public string subtitle { get; set; }
        public string texto { get; set; }
        public string imagenSrc { get; set; }
        public int priority { get; set; }
        public int numViews { get; set; }
        public int groupId { get; set; }
        public int newsLikes { get; set; }
        public int clasificationId { get; set; }
        public int hasLikeIt { get; set; }
        public string clasificationDesc { get; set; }
        public bool showPriority { get; set; }
        public bool showLikeIt { get; set; }
        public string showTo { get; set; }
    }
}
