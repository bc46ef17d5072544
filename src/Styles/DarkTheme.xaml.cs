/*
 * Code-behind for a resource dictionary whose XAML is compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DarkTheme: ResourceDictionary
    {
        public DarkTheme()
        {
            InitializeComponent();
        }
    }
}
