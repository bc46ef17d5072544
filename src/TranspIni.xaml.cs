/*
 * Lets the user pick a shift and a date, loads the route and vehicle configurations for that pair,
 * and opens a comment catalog page for the chosen one. Shifts are fetched once, when the page
 * first appears. Changing the shift or the date reloads the routes into the list, and a search bar
 * filters that list in memory. Picking a route fills the vehicle picker from the loaded routes,
 * and the next button passes the picker's item and the date on. The activity indicator is turned
 * on before each load and off after it, on success or failure.
 */
namespace WellaTor
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using WellaTor.MarkupExtensions;
    using WellaTor.Models;
    using WellaTor.Services;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TranspIni : ContentPage
    {
        
        /// <summary>
        /// Routes from the latest GetRoutesConfig call; stays null until the first load, and both
        /// the search filter and the route selection handler check or read it.
        /// </summary>
        private ObservableCollection<RouteVehicleConfig> oRvConfig;

        private ObservableCollection<Shift> oShift;

        /// <summary>
        /// Set to false once the first shift load returns, even after a failed one, since
        /// GetListOfShift catches its own errors; returning from a pushed page therefore keeps the
        /// current shift list.
        /// </summary>
        public bool firstTime { get; set; }

        public TranspIni()
        {
            this.InitializeComponent();
            this.firstTime = true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (this.firstTime == true)
            {
                await GetListOfShift();
                this.firstTime = false;
            }
        }
        public async Task GetListOfShift()
        {
            ShiftService shiftService = new ShiftService();
            try
            {
                TurnOnOff(true);
                var shifts = await shiftService.GetListOfShift();
                oShift = new ObservableCollection<Shift>(shifts);
                this.pckTurno.ItemsSource = oShift; 
                TurnOnOff(false);
            }
            catch (System.Net.Http.HttpRequestException)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }
        /// <summary>
        /// Shows no alert itself: it turns the spinner off and rethrows, so the date and shift
        /// handlers decide the message.
        /// </summary>
        public async Task GetRoutesConfig()
        {
            try
            {
                TurnOnOff(true);
                RvConfigService rvService = new RvConfigService();
                Shift selectedShift = this.pckTurno.SelectedItem as Shift;
                // The date is sent as day-month-year with two-digit day and month, e.g. day 5 of
                // month 3 becomes "05-03-" followed by the four-digit year.
                var routesOfDay = await rvService.GetRoutesOfDay(this.dpDate.Date.ToString("dd-MM-yyyy"),selectedShift.shiftId);
                this.oRvConfig = new ObservableCollection<RouteVehicleConfig>(routesOfDay);
                // Both views are cleared before the count check, so a load that returns no routes
                // leaves them empty instead of showing the previous shift's or date's results.
                this.lstRutas.ItemsSource = null;
                this.pckVehicle.ItemsSource = null;
                if (oRvConfig.Count == 0)
                {
                    await DisplayAlert("Aviso", "No se encontraron rutas para el transporte", "OK");
                }
                else
                {
                    this.lstRutas.ItemsSource = this.oRvConfig;
                }
                TurnOnOff(false);
            }
            catch (System.Net.Http.HttpRequestException httpEx)
            {
                this.TurnOnOff(false);
                throw httpEx;
            }
            catch (Exception ex)
            {
                this.TurnOnOff(false);
                throw ex;
            }
        }
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
        }
        void SbRuta_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (oRvConfig != null && oRvConfig.Count > 0)
            {
                // The search text is upper-cased and matched as a case-sensitive substring of
                // routeLabel; empty or null text becomes "", which matches every label and
                // restores the full list.
                this.lstRutas.ItemsSource = oRvConfig.Where(o => o.routeLabel.Contains((this.sbRuta.Text ?? "").ToUpper()));
            }
        }
        async void DpDate_DateSelected(object sender, DateChangedEventArgs e)
		{
            try
            {
                // Loading routes needs a shift id, so a date change without a shift only prompts
                // the user.
                if (this.pckTurno.SelectedItem == null)
                {
                    await DisplayAlert("Aviso", "Seleccionar un turno", "OK");
                    return;
                }


                await GetRoutesConfig();
                
            }
            catch (System.Net.Http.HttpRequestException httpEx)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }
        async void LstRutas_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            try
            {
                RouteVehicleConfig selectedRouteConfig = this.lstRutas.SelectedItem as RouteVehicleConfig;

                // The picker gets only the loaded entries equal to the selected route, and the
                // first one is preselected so the next button has a vehicle item to send.
                this.pckVehicle.ItemsSource = oRvConfig.Where(o => o == selectedRouteConfig).ToList();
                if(pckVehicle.ItemsSource.Count > 0)
                { 
                    pckVehicle.SelectedIndex = 0; 
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }
        async void BtnNext_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Only the route selection is checked; the vehicle comes from the picker that
                // route selection has already filled and preselected.
                if (this.lstRutas.SelectedItem != null)
                {
                    RouteVehicleConfig selectedVehicleConfig = this.pckVehicle.SelectedItem as RouteVehicleConfig;
                    await Navigation.PushAsync(new CatalogComment(selectedVehicleConfig, this.dpDate.Date.ToString("dd-MM-yyyy")));
                    return;
                }
                await DisplayAlert("AViso", "seleccionar ruta y vehiculo", "OK");
            }
            catch (System.Net.Http.HttpRequestException httpEx)
            {
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        async void PckTurno_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            try
            {
                // A cleared shift selection also raises this event, and in that case nothing is
                // loaded.
                if (this.pckTurno.SelectedItem == null)
                {
                    return;
                }

                await GetRoutesConfig();
            }
            catch (System.Net.Http.HttpRequestException httpEx)
            {
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }
    }
}
