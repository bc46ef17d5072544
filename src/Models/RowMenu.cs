/*
 * Data holder for one menu row with its title, description and icon string.
 */
namespace WellaTor.Models
{
    public class RowMenu
    {
        public string title { get; set; }
        public string description { get; set; }
        public string icon { get; set; }
    }
}
