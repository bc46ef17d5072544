/*
 * Shows a transport schedule page in which the user picks a shift, sees the route schedules for
 * that shift and can select one route. On its first appearance the page loads the shift list into
 * the picker. Choosing a shift fetches that shift's route schedules into the list. Pull-to-refresh
 * fetches them again, and the search bar filters them by route label. Selecting a row fills the
 * detail labels, stores the route label locally and posts it to the server as the user's route
 * preference. All of these paths share one cached schedule collection and one loading indicator.
 */
using WellaTor.Models;
using WellaTor.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TranspSchedule : ContentPage
    {
        /// <summary>
        /// Holds the full, unfiltered schedules from the last fetch. The search filter always reads
        /// from this collection, so typing never triggers a new server call.
        /// </summary>
        ObservableCollection<RouteSchedule> oRouteSchedule;
        ObservableCollection<Shift> oShift;
        /// <summary>
        /// Stops the shift list from being fetched again each time the page reappears, for example
        /// after returning from another page.
        /// </summary>
        private bool hasAppeared = false;
        public TranspSchedule()
        {
            InitializeComponent();
        }
        protected override async void OnAppearing()
        {
            try
            {
                // The shift fetch runs only on the first appearance of this page instance.
                if (hasAppeared == false)
                {
                    base.OnAppearing();
                    await GetListOfShift();
                    hasAppeared = true;
                }
            }
            catch (System.Net.Http.HttpRequestException)
            {
                this.TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception)
            {
                await DisplayAlert("Aviso", "Se produjo un error al cargar los datos", "OK");
            }
        }
        /// <summary>
        /// Pull-to-refresh handler that reloads the schedules for the currently picked shift. Every
        /// path sets IsRefreshing back to false, since otherwise the list would keep showing its
        /// refresh spinner.
        /// </summary>
        private async void LstSchedule_Refreshing(object sender, EventArgs e)
        {
            var routeService = new RouteService();
            try
            {
                var selectedItem = this.pckShift.SelectedItem as Shift;
                // With no shift picked there is nothing to reload, so the spinner is stopped and
                // the handler leaves.
                if (selectedItem == null)
                {
                    this.lstSchedule.IsRefreshing = false;
                    return;
                }
                List<RouteSchedule> data = await routeService.GetRoutePointBegin(selectedItem.shiftId);
                oRouteSchedule = new ObservableCollection<RouteSchedule>(data);
                // Clearing ItemsSource first forces the list to rebind even when the new data
                // matches the old.
                this.lstSchedule.ItemsSource = null;
                this.lstSchedule.ItemsSource = oRouteSchedule;
                // The search text is applied again after the reload, so an active filter survives
                // a refresh.
                if (oRouteSchedule != null && oRouteSchedule.Count > 0 && !string.IsNullOrEmpty(this.sbRuta.Text))
                {
                    // Only the query is upper-cased, not the label. A query of "r1" becomes "R1",
                    // so it matches a label such as "R1-NORTE" but not one written in lower case.
                    this.lstSchedule.ItemsSource = oRouteSchedule.Where(o => o.routeLabel.Contains(this.sbRuta.Text.ToUpper()));
                }
                // Resets the detail labels to their bare captions, since the earlier selection may
                // no longer be in the list.
                lblInicio.Text = "Punto de inicio:";
                lblTime.Text = "Hora de inicio:";
                lblTruckNo.Text = "Número de camión:";
                lblDriver.Text = "Chofer:";
                this.lstSchedule.IsRefreshing = false;

            }
            catch (System.Net.Http.HttpRequestException)
            {
                this.TurnOnOff(false);
                this.lstSchedule.IsRefreshing = false;
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                this.TurnOnOff(false);
                this.lstSchedule.IsRefreshing = false;
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }
        public async Task GetListOfShift()
        {
            var shiftService = new ShiftService();
            try
            {
                // The loading indicator is shown before the call and hidden on success and in both
                // error branches.
                this.TurnOnOff(true);
                List<Shift> data = await shiftService.GetListOfShift();
                oShift = new ObservableCollection<Shift>(data);
                this.pckShift.ItemsSource = oShift;
                this.TurnOnOff(false);
            }
            catch (System.Net.Http.HttpRequestException)
            {
                this.TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                this.TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        private async void SbRuta_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The filter does nothing until schedules have been loaded.
                if (oRouteSchedule != null && oRouteSchedule.Count > 0)
                {
                    // Null text becomes "". Because Contains("") is true for any label, clearing
                    // the search bar shows every schedule again.
                    this.lstSchedule.ItemsSource = oRouteSchedule.Where(o => o.routeLabel.Contains((this.sbRuta.Text ?? "").ToUpper()));
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }
        /// <summary>
        /// Fetches the schedules for the picked shift and shows them without applying the search
        /// text. An empty result brings up a notice instead of leaving the list silently blank.
        /// </summary>
        public async Task GetSchedule()
        {
            var routeService = new RouteService();
            try
            {
                var selectedItem = this.pckShift.SelectedItem as Shift;
                this.TurnOnOff(true);
                List<RouteSchedule> data = await routeService.GetRoutePointBegin(selectedItem.shiftId);
                oRouteSchedule = new ObservableCollection<RouteSchedule>(data);
                this.lstSchedule.ItemsSource = oRouteSchedule;
                this.TurnOnOff(false);
                if (oRouteSchedule.Count == 0)
                {
                    await DisplayAlert("Aviso", "No hay datos para el turno seleccionado", "OK");
                }
            }
            catch (System.Net.Http.HttpRequestException)
            {
                this.TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                this.TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }
        /// <summary>
        /// Shows and starts, or hides and stops, the activity indicator in one call.
        /// </summary>
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
        }
        private async void LstSchedule_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var preferenceService = new UserPreferencesService();
                UserPreferences preference = new UserPreferences();
                Shift selectedShift = this.pckShift.SelectedItem as Shift;
                RouteSchedule selectedRow = this.lstSchedule.SelectedItem as RouteSchedule;
                // The selection can come back null, for example after the ItemsSource has been
                // replaced, so the handler leaves without changing anything.
                if (selectedRow == null)
                {
                    return;
                }
                lblInicio.Text = string.Format("Punto de inicio: {0}", selectedRow.point);
                lblTime.Text = string.Format("Hora de inicio: {0}", selectedRow.begin);
                lblTruckNo.Text = string.Format("Número de camión: {0}", selectedRow.truckCode);
                lblDriver.Text = string.Format("Chofer: {0}", selectedRow.driverName);
                // The route label is saved on the device before the server call, so it is kept
                // even if the post fails.
                Preferences.Set(AppConstants.HORARIOS_ROUTE, selectedRow.routeLabel);
                this.TurnOnOff(true);
                // Builds a primary TRANSPORT/ROUTE preference for the current employee. value1
                // holds the route label and value2 holds the shift id.
                preference.empId = User.employeeNumber;
                preference.preferenceGroup = "TRANSPORT";
                preference.preferenceClass = "ROUTE";
                preference.preferenceIsPrimary = "1";
                preference.value1 = selectedRow.routeLabel;
                // If no shift is selected, this throws and the error is shown.
                preference.value2 = selectedShift.shiftId;
                preference.status = "1";
                await preferenceService.PostPreference(preference);
                this.TurnOnOff(false);
            }
            catch (Exception ex)
            {
                this.TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        private async void PckShift_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Both checks return early when the picker has no selection. This avoids a
                // schedule fetch with no shift.
                if (pckShift.SelectedItem == null)
                {
                    return;
                }
                if (pckShift.SelectedIndex == -1)
                {
                    return;
                }
                // GetSchedule handles its own errors, so the shift id below is saved even when the
                // schedule fetch fails.
                await GetSchedule();
                Shift selectedItem = this.pckShift.SelectedItem as Shift;
                Preferences.Set(AppConstants.HORARIOS_SHIFT, selectedItem.shiftId);
            }
            catch (System.Net.Http.HttpRequestException)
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
