/*
 * Data holder for a shift, with its id kept as a string and its description.
 */
namespace WellaTor.Models
{
    public class Shift
    {
        public string shiftId { get; set; }
        public string shiftDescription { get; set; }

    }
}
