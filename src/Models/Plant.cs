/*
 * Plain data holder pairing a numeric plant id with its description.
 */
namespace WellaTor.Models
{
    public class Plant
    {
        public int plantId { get; set; }
        public string plantDescription { get; set; }
    }
}
