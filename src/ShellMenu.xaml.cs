/*
 * Defines the app's Shell, which maps route names to page types so Shell navigation can resolve
 * them. It also replaces the whole Shell with a login page when a menu item is clicked. It also
 * blocks back navigation out of the "Salud" section.
 */
using WellaTor.MarkupExtensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShellMenu : Shell
    {
        public ShellMenu()
        {
            InitializeComponent();

            // Each route name maps to a page type that Shell creates when that name is navigated
            // to; the type is not instantiated here.
            Routing.RegisterRoute("login", typeof(MainPage));
            Routing.RegisterRoute("menuoption", typeof(MenuOptions));
            Routing.RegisterRoute("comedor", typeof(FxDinner));
            Routing.RegisterRoute("miinformacion", typeof(MyInfo));
            Routing.RegisterRoute("rhmenu", typeof(RhMenu));
            Routing.RegisterRoute("suggestions", typeof(SuggestIni));
            Routing.RegisterRoute("noticias", typeof(NewsHdr));
            Routing.RegisterRoute("tribu", typeof(Tribu));
            Routing.RegisterRoute("transportemenu", typeof(TranspMenu));
            Routing.RegisterRoute("transportsettings", typeof(TransportSettings));
            Routing.RegisterRoute("transportrutas", typeof(TranspSchedule));
            Routing.RegisterRoute("mapupg", typeof(TrackingMapUpg));
            Routing.RegisterRoute("trackingtruck", typeof(TrackingTruck));

            Routing.RegisterRoute("dalberoeats", typeof(BelretorEats));
            Routing.RegisterRoute("deducciones", typeof(PayCheckCharges));


        }

        async void MenuItem_Clicked(object sender, EventArgs e)
        {

            try
            {
                // Replacing MainPage discards this Shell and its navigation history rather than
                // navigating within it.
                Application.Current.MainPage = new NavigationPage(new MainPage());

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");

            }
        }

        void OnNavigating(object sender, ShellNavigatingEventArgs e)
        {
            try
            {
                var currentTitle = "";
                if (Shell.Current != null)
                {
                    currentTitle = Shell.Current.CurrentItem.Title;
                    // Only Pop navigations are cancelled, and only when the current item's title
                    // is exactly "Salud"; pushes and other sections proceed.
                    if (e.Source == ShellNavigationSource.Pop && currentTitle == "Salud")
                    {
                        e.Cancel();
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors, such as a null CurrentItem, are only logged, so the navigation goes
                // ahead uncancelled.
                Console.Write(ex.ToString());
            }
        }
    }
}
