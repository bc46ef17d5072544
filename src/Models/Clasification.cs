/*
 * Plain data holder pairing an int id with description and icon strings.
 */
namespace WellaTor.Models
{
    public class Clasification
    {
        public int clasificationId { get; set; }
        public string clasificationDesc { get; set; }
        public string icon { get; set; }
    }
}
