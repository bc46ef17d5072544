/*
 * Lets an employee pick a day and a time slot for a FONACOT appointment and send it as a service
 * request. On first appearance the page loads the available days, limits the date picker to the
 * first and last of them, and preselects the matching day; selecting a day loads its hours through
 * GetHours. The submit handler checks that a day and a free hour are chosen, posts the request,
 * reloads the hours and shows the response in a modal page. TurnOnOff surrounds the remote calls
 * so the loading indicator and isNotBusy change together.
 */
using WellaTor.Models;
using WellaTor.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FonacotSchedule
    {
        /// <summary>
        /// Two-way bindable property so XAML bindings can follow the busy state; TurnOnOff is what
        /// sets it.
        /// </summary>
        public static readonly BindableProperty isNotBusyProperty =
            BindableProperty.Create(nameof(isNotBusy), typeof(bool), typeof(FonacotSchedule), null, BindingMode.TwoWay);

        public bool isNotBusy
        {
            get => (bool)GetValue(isNotBusyProperty);
            set => SetValue(isNotBusyProperty, value);
        }
        public List<AppointmentDay> availableDays { get; set; }

        /// <summary>
        /// Set only after a successful load, so a failed load is tried again on the next appearance
        /// while later appearances keep the loaded days.
        /// </summary>
        public bool hasBeenShown { get; set; }
        public FonacotSchedule()
        {
            InitializeComponent();
        }
        protected async override void OnAppearing()
        {
            try
            {
                if (hasBeenShown) return;
                TurnOnOff(true);
                ApptDayService apptDayService = new ApptDayService();
                availableDays = await apptDayService.GetDays();
                lstDays.ItemsSource = availableDays;
                if (availableDays.Count > 0)
                {
                    // The range follows list order: the minimum comes from the first entry's date
                    // and the maximum from the last, each parsed from its string form.
                    dtpAppointment.MinimumDate = DateTime.Parse(availableDays.Select(a => a.date).FirstOrDefault().ToString());
                    dtpAppointment.MaximumDate = DateTime.Parse(availableDays.Select(a => a.date).LastOrDefault().ToString());
                    // Days match by exact string equality between the stored date and the picker's
                    // DateTime.ToString(), so both must share one format and culture; when none
                    // matches, no day is preselected.
                    lstDays.SelectedItem = availableDays.Where(r => r.date == dtpAppointment.Date.ToString()).FirstOrDefault();
                }
                hasBeenShown = true;
                TurnOnOff(false);
            }
            catch (System.Net.Http.HttpRequestException)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
                return;
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("", ex.Message, "OK");
            }
        }

        private async void DtpAppointment_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                // availableDays stays null until OnAppearing has loaded it; with an empty list the
                // user is told there is no data.
                if (availableDays.Count == 0)
                {
                    await DisplayAlert("Aviso", "No hay datos", "OK");
                    return;
                }
                var day = availableDays.Where(r => r.date == dtpAppointment.Date.ToString()).FirstOrDefault();
                if (day == null) {
                    await DisplayAlert("Aviso", "Seleccionar una fecha que se encuentre en la lista.", "OK");
                    return;
                }
                // Setting SelectedItem raises the list's ItemSelected event, and ScrollTo brings
                // the day into view without animation.
                lstDays.SelectedItem = day;
                lstDays.ScrollTo(day, ScrollToPosition.Center, false);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
            
        }

        private async void LstDays_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            try
            {
                // Runs on every selection change, including ones made from code; when the
                // selection is cleared, GetHours skips the null day and the hours list stays as it
                // was.
                TurnOnOff(true);
                await GetHours();
                TurnOnOff(false);
            }
            catch (System.Net.Http.HttpRequestException)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
                return;
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        private async void BtnAppointment_Clicked(object sender, EventArgs e)
        {
            try
            {
                TurnOnOff(true);
                string message;
                int requestNumber;
                ApptDayService apptDayService = new ApptDayService();
                RequestService serviceRequest = new RequestService();

                if (lstDays.SelectedItem == null)
                {
                    TurnOnOff(false);
                    await DisplayAlert("Aviso", "Seleccionar día", "OK");
                    return;
                }
                if(lstHours.SelectedItem == null)
                {
                    TurnOnOff(false);
                    await DisplayAlert("Aviso", "Seleccionar horario.", "OK");
                    return;
                }
                AppointmentDay day = lstDays.SelectedItem as AppointmentDay;
                AppointmentHours hour = lstHours.SelectedItem as AppointmentHours;
                // A non-empty occupied value marks the slot as taken, so it is refused before any
                // request is built.
                if (!string.IsNullOrEmpty(hour.occupied))
                {
                    TurnOnOff(false);
                    await DisplayAlert("Aviso", "El horario seleccionado ya no esta disponible.", "OK");
                    return;
                }
                serviceRequest.serviceType = AppConstants.TIPO_SRV_FON;
                // A non-numeric employee number throws here and is reported by the general catch
                // with its message.
                serviceRequest.employeeNum = Int32.Parse(User.employeeNumber);
                serviceRequest.year = day.year;
                serviceRequest.week = day.week;
                serviceRequest.numDay = day.numDay;
                serviceRequest.hour = hour.tmHour;
                // Invariant culture keeps English month abbreviations in the day-month-year string
                // whatever the device language.
                serviceRequest.dateStr = DateTime.Parse(day.date).ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture);
                string response = await apptDayService.PostRequestService(serviceRequest);
                // Hours are reloaded before the confirmation so the requested slot shows its new
                // state; this also clears the hour selection.
                await GetHours();
                // A numeric response is treated as the request number and placed in the
                // confirmation text; any other response is shown as it came back.
                if (int.TryParse(response, out requestNumber))
                {
                    message = $"Tu petición de cita a FONACOT ha sido solicitada a recursos humanos con el número {response}, debe estar al pendiente de la confimación de su cita por este medio en la opción de mis requerimientos. No olvide checar el estatus de tu petición el dia Jueves en la tarde.";
                } else
                {
                    message = response;
                }
                TurnOnOff(false);
                await Navigation.PushModalAsync(new ConfirmationFon(message));
            }
            catch (System.Net.Http.HttpRequestException)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
                return;
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }

        }
        /// <summary>
        /// Passing true shows and spins the indicator and marks the page busy; passing false
        /// reverses all three.
        /// </summary>
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
            isNotBusy = !onOff;
        }
        public async Task GetHours()
        {
            ApptHoursService apptHours = new ApptHoursService();
            AppointmentDay day = lstDays.SelectedItem as AppointmentDay;
            if(day != null)
            {
                lstHours.ItemsSource = await apptHours.GetHours(day);
                // Clearing the selection keeps an hour picked for the previous day from being
                // submitted with the new day.
                lstHours.SelectedItem = null;
            }
        }
    }
}
