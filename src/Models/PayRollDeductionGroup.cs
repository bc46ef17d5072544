/*
 * A titled list of PayRollDeduction: the group is itself the list, and it stays empty until items
 * are added.
 */
using System.Collections.Generic;

namespace WellaTor.Models
{
    public class PayRollDeductionGroup : List<PayRollDeduction>
    {
        public string Title { get; set; }

        public PayRollDeductionGroup(string title)
        {
            Title = title;
        }
    }
}
