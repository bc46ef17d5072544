/*
 * Code-behind for a resource dictionary whose entries come from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor.Styles
{
    public partial class WhiteTheme: ResourceDictionary
    {
        public WhiteTheme()
        {
            InitializeComponent();
        }
    }
}
