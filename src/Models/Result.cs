/*
 * Pairs a result string with a payload typed as object, which callers must cast to use.
 */
namespace WellaTor.Models
{
    public class Result
    {
        public string result { get; set; }
        public object data { get; set; }
    }

}
