/*
 * Subclasses Entry without adding any member, so it offers only what Entry itself has.
 */
using Xamarin.Forms;

namespace WellaTor
{
    public class CustomEntry : Entry
    {
    }
}
