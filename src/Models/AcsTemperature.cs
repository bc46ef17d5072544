/*
 * Plain data holder with no logic. employeeNumber is a string, while AcsQuestionHdr keeps
 * empNumber as an int, so comparing the two needs a conversion.
 */
namespace WellaTor.Models
{
    public class AcsTemperature
    {
        public int acsCtlId { get; set; }
        public string employeeNumber { get; set; }
        public float temperature { get; set; }
        public string empType { get; set; }
        public string creationDate { get; set; }
        public int countTimes { get; set; }
        public int status { get; set; }
        public int numberDay { get; set; }
        public string firstLetterDay { get; set; }
    }
}
