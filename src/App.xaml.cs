using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// While true, the map pages keep refreshing the vehicle position; their OnDisappearing clears it.
        /// </summary>
        public static bool getVehiclePosition;

        public App()
        {
            InitializeComponent();

            // A device that is not registered yet starts at the terms; TermsCond, Instructions,
            // RegisterUser and MainPage each remove the page below them from this stack.
            if (Preferences.ContainsKey(AppConstants.DEVICE_ID))
                MainPage = new NavigationPage(new MainPage());
            else
                MainPage = new NavigationPage(new TermsCond());
        }
    }
}
