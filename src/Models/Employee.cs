/*
 * Plain data holder with no logic; employeeNum is a string and points is an int. The four vacation
 * figures are floats, so fractional day counts fit. employeeBirthDay stays an unparsed string.
 */
namespace WellaTor.Models
{
    public class Employee
    {
        public string employeeNum { get; set; }
        public string employeeName { get; set; }
        public string lastName { get; set; }
        public string areaName { get; set; }
        public string workArea { get; set; }
        public string workLine { get; set; }
        public int points { get; set; }
        public float vacationDays { get; set; }
        public float vacationPlanned { get; set; }
        public float vacationSaldo { get; set; }
        public float vacationNoDisponible { get; set; }
        public string responsable { get; set; }
        public string bussinessUnitMan { get; set; }
        public string employeeBirthDay { get; set; }
    }
}
