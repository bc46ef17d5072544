/*
 * Holds an employee number, password, two tokens and isPlayer as static properties, so one set of
 * values is shared by every caller in the process.
 */
namespace WellaTor.Models
{
    public static class User
    {
        public static string employeeNumber { get; set; }
        public static string password { get; set; }
        public static string securityToken { get; set; }
        public static string gpsToken { get; set; }
        public static string isPlayer{ get; set; }
        public static string Deserialize() { return password; }
        public static string Serialize() { return password; }
    }

}
