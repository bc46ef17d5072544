/*
 * Plain data holder pairing an int id with a caption string.
 */
namespace WellaTor.Models
{
    public class DinnerMenuOptions
    {
        public int dinnerMenuOptionId { get; set; }
        public string dinnerMenuOptionCaption { get; set; }
    }
}
