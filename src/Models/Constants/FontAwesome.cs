/*
 * Holds icon glyphs as one-character string constants and maps a few category codes to them
 * through ReturnCodeIcon, so callers can show an icon for a category by passing its code.
 */
namespace WellaTor.Models.Constants
{
    public static class FontAwesome
    {
        public const string User = "\uF007";
        public const string Edit = "\uF044";
        public const string Eye = "\uF06E";
        public const string CheckCircle = "\uF058";
        public const string Comments = "\uF086";
        public const string Hospital = "\uF0F8";
        public const string Futbol = "\uF1E3";
        public const string Newspaper = "\uF1EA";
        public const string AddressCard = "\uF2BB";
        public const string Handshake = "\uF2B5";
        public const string ListAlt = "\uF022";
        public const string Bookmark = "\uF02E";
        public const string CalendarAlt = "\uF073";
        public const string Heart = "\uF004";


        /// <summary>
        /// Compares name case-sensitively against five fixed codes: "JOB" gives AddressCard, while
        /// "job", null or any other value gives an empty string, so callers get no glyph rather
        /// than an exception.
        /// </summary>
        public static string ReturnCodeIcon(string name)
        {
            if (name == "HEALTH")
                return Hospital;
            else if (name == "JOB")
                return AddressCard;
            else if (name == "SOCIAL")
                return Handshake;
            else if (name == "EDU")
                return Edit;
            else if (name == "TODOS")
                return ListAlt;
            else
                return "";
        }

    }
}
