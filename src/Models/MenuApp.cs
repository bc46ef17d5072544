/*
 * Plain data holder of strings only; isEnabled is text, not a bool.
 */
namespace WellaTor.Models
{
    public class MenuApp
    {
        public string menuOption { get; set; }
        public string menuGroup { get; set; }
        public string isEnabled { get; set; }
    }
}
