/*
 * Supplies the fixed list of dinner menu options, ids 1 through 8, each paired with a caption,
 * without any network call.
 */
namespace WellaTor.Services
{
    using System.Collections.Generic;

    public class DinnerMenuOptionsService
    {
        public List<Models.DinnerMenuOptions> GetMenuOptions()
        {
            // A new list is built on every call, so a caller that adds, removes or edits entries
            // does not change what later calls return.
            return new List<Models.DinnerMenuOptions>() {
            new Models.DinnerMenuOptions(){ dinnerMenuOptionId = 1, dinnerMenuOptionCaption = "Desayuno" },
            new Models.DinnerMenuOptions(){ dinnerMenuOptionId = 2, dinnerMenuOptionCaption = "Comida" },
            new Models.DinnerMenuOptions(){ dinnerMenuOptionId = 3, dinnerMenuOptionCaption = "Cheff" },
            new Models.DinnerMenuOptions(){ dinnerMenuOptionId = 4, dinnerMenuOptionCaption = "Especial" },
            new Models.DinnerMenuOptions(){ dinnerMenuOptionId = 5, dinnerMenuOptionCaption = "Light" },
            new Models.DinnerMenuOptions(){ dinnerMenuOptionId = 6, dinnerMenuOptionCaption = "Parrillas" },
            new Models.DinnerMenuOptions(){ dinnerMenuOptionId = 7, dinnerMenuOptionCaption = "Ensalada" },
            new Models.DinnerMenuOptions(){ dinnerMenuOptionId = 8, dinnerMenuOptionCaption = "Gran Vid" }
            };
        }
    }
}
