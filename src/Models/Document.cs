/*
 * Plain data holder of three strings; fecha is unparsed text.
 */
namespace WellaTor.Models
{
    public class Document
    {
        public string description { get; set; }
        public string tipoDocumento { get; set; }
        public string fecha { get; set; }
    }
}
