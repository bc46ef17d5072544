/*
 * Plain data holder pairing a string id with a name.
 */
namespace WellaTor.Models
{
    public class DocumentOption
    {
        public string documentId { get; set; }
        public string documentName { get; set; }
    }
}
