/*
 * Plain data holder: an int id, a description string and a double price.
 */
namespace WellaTor.Models
{
    public class Drink
    {
        public int drinkId { get; set; }
        public string drinkDescription { get; set; }
        public double price { get; set; }
    }
}
