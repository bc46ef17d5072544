/*
 * A list of WeeklyMenu items that also carries a header and day number for the whole group.
 */
using WellaTor.Models;
using System.Collections.Generic;

namespace WellaTor.Models
{
    public class WeeklyMenuList : List<WeeklyMenu>
    {
        public string header { get; set; }
        public int dayNo { get; set; }
    }
}
