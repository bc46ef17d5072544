/*
 * Plain data holder with no logic; status is a string here, while DinnerOrder uses an int.
 */
namespace WellaTor.Models
{
    public class Dinner
    {
        public int dinnerId { get; set; }
        public string dinnerDescription { get; set; }
        public string dishType { get; set; }
        public int plantId { get; set; }
        public string status { get; set; }
    }
}
