/*
 * Data holder for one dish in a weekly menu, placed by week, weekDay and dayNo, with the dish's
 * id, name, description and image source.
 */
namespace WellaTor.Models
{
    public class WeeklyMenu
    {
        public int weeklyMenuId { get; set; }
        public string weekDay { get; set; }
        public string comida { get; set; }
        public int week { get; set; }
        public int dishId { get; set; }
        public string dishName { get; set; }
        public string src { get; set; }
        public string dishDescription { get; set; }
        public int dayNo { get; set; }
        /// <summary>
        /// Price data is split in two: priceFx is kept as a string while exceededPrice is a float.
        /// </summary>
        public string priceFx { get; set; }
        public float exceededPrice { get; set; }
    }
}
