/*
 * Plain data holder pairing a user string with a token string.
 */
namespace WellaTor.Models
{
    public class Fire
    {
        public string user { get; set; }
        public string token { get; set; }

    }
}
