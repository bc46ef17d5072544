/*
 * Plain data holder: a code with two string attributes.
 */
namespace WellaTor.Models
{
    public class Parameter
    {
        public string code { get; set; }
        public string Attribute1 { get; set; }
        public string Attribute2 { get; set; }
    }
}
