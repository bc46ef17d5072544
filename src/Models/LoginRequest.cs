/*
 * Data holder with no access modifier, so it is internal and usable only within this assembly.
 * Most fields are strings, but isLock is an int while isActive is text, and empPicture holds raw
 * picture bytes.
 */
namespace WellaTor.Models
{
    class LoginRequest
    {
        public string userName { get; set; }
        public string userPassword { get; set; }
        public string ipAddress { get; set; }
        public string routeID { get; set; }
        public string vehicleID { get; set; }
        public string shiftType { get; set; }
        public string deviceId { get; set; }
        public string gpsToken { get; set; }
        public string token { get; set; }
        public string isPlayer { get; set; }
        public byte[] empPicture { get; set; }
        public string rfc { get; set; }
        public string imss { get; set; }
        public string relative { get; set; }
        public int isLock { get; set; }
        public string isActive { get; set; }
    }
}
