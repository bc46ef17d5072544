/*
 * Shows the details of the user's saved transport route and sends the user on to the map, the
 * transport settings or the route list. On its first appearance the page calls GetMyFavoriteRoute
 * once. That method reads the saved shift and route from Preferences, fetches the schedules for
 * that shift and fills the labels from the matching entry. TurnOnOff ties the loading indicator to
 * the isNotBusy bindable property while the fetch runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TranspMenu : ContentPage
    {
        /// <summary>
        /// Set only after the first route load has finished, so later appearances skip the reload.
        /// </summary>
        bool hasAppeared;

        /// <summary>
        /// Two-way bindable property that always holds the opposite of the loading state TurnOnOff
        /// sets.
        /// </summary>
        public static readonly BindableProperty isNotBusyProperty = BindableProperty.Create("isNotBusy", typeof(bool), typeof(TranspMenu), null, BindingMode.TwoWay);
        public bool isNotBusy
        {
            get { return (bool)GetValue(isNotBusyProperty); }
            set { SetValue(isNotBusyProperty, value); }
        }

        public TranspMenu()
        {
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            try
            {
                if (!hasAppeared)
                {
                    base.OnAppearing();

                    // GetMyFavoriteRoute catches its own errors, so hasAppeared becomes true even
                    // when the load fails.
                    await GetMyFavoriteRoute();

                    hasAppeared = true;
                }
            }
            catch (System.Net.Http.HttpRequestException)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception)
            {
                await DisplayAlert("Aviso", "Se produjo un error al cargar los datos", "OK");
            }
        }


        private async void BtnGps_Clicked(object sender, EventArgs e)
        {
            try
            {
                string routeID = "";
                //Valida información preferences
                routeID = Preferences.Get(AppConstants.ROUTE_ID, "");
                // A missing key and an empty saved value both give "", so either case opens
                // settings with data=true instead of the map.
                if (Preferences.ContainsKey(AppConstants.ROUTE_ID) && !string.IsNullOrEmpty(routeID))
                    await Shell.Current.GoToAsync("mapupg");
                else
                    await Shell.Current.GoToAsync("transportsettings?data=true");
            }
            catch (System.Net.Http.HttpRequestException)
            {
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception exp)
            {
                await DisplayAlert("Error", exp.Message, "OK");
            }
        }

        private async void BtnRutas_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Shell.Current.GoToAsync("transportrutas");
            }
            catch (System.Net.Http.HttpRequestException)
            {
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception exp)
            {
                await DisplayAlert("Error", exp.Message, "OK");
            }
        }

        /// <summary>
        /// Only runs the fetch when both the shift and the route preferences are non-empty;
        /// otherwise it just turns the indicator on and off. It takes the first schedule whose
        /// routeLabel equals the saved route. For example, a saved route "R2" with schedules
        /// labelled R1 and R2 picks the second one. If no schedule matches, the labels keep their
        /// earlier text.
        /// </summary>
        public async Task GetMyFavoriteRoute()
        {
            var routeService = new Services.RouteService();

            try
            {
                // The indicator turns on before any await, and the normal path and both catch
                // blocks each turn it off again.
                TurnOnOff(true);
                //Valida información preferences
                if (!string.IsNullOrEmpty(Preferences.Get(AppConstants.HORARIOS_SHIFT, "")) && !string.IsNullOrEmpty(Preferences.Get(AppConstants.HORARIOS_ROUTE, "")))
                {
                    List<Models.RouteSchedule> route = new List<Models.RouteSchedule>(await routeService.GetRoutePointBegin(Preferences.Get(AppConstants.HORARIOS_SHIFT, "")));
                    Models.RouteSchedule ourStop = route.Where(o => o.routeLabel == Preferences.Get(AppConstants.HORARIOS_ROUTE, "")).FirstOrDefault();
                    if (ourStop != null)
                    {
                        LblDriver.Text = string.Format("Chofer: {0}", ourStop.driverName);
                        LblInicio.Text = string.Format("Punto de inicio: {0}", ourStop.point);
                        LblTime.Text = string.Format("Hora de inicio: {0}", ourStop.begin);
                        LblTruckNo.Text = string.Format("Número de camión: {0}", ourStop.truckCode);
                        LblRoute.Text = string.Format("Tu ruta: {0}", ourStop.routeLabel);
                    }
                }
                TurnOnOff(false);
            }
            catch (System.Net.Http.HttpRequestException)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception exp)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", exp.Message, "OK");
            }
        }

        /// <summary>
        /// TurnOnOff(true) shows and spins aiLoading and sets isNotBusy to false. TurnOnOff(false)
        /// does the reverse.
        /// </summary>
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
            isNotBusy = !onOff;
        }
    }
}
