/*
 * Plain data holder for one service request in the request list; every field, including the
 * assigned date and both voltages, is stored as an unvalidated string.
 */
using System;

namespace WellaTor.Models
{
    public class MyRequestServ
    {
        public string requestID { get; set; }
        public string requestType { get; set; }
        public string requestStatus { get; set; }
        public string areaName { get; set; }
        public string assignedDate { get; set; }
        public string reportVoltage { get; set; }
        public string reverseVoltage { get; set; }
        public string comments { get; set; }
        public string colorToShow { get; set; }
        public string description { get; set; }
    }
}
