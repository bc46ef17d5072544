/*
 * Shows the signed-in employee's HR requests in a list and lets them send a new request for the
 * selected entry. Each time the page appears, or the list is pulled to refresh, the list is
 * reloaded from RhRequestService using User.employeeNumber. TurnOnOff ties the loading indicator
 * to the bindable isNotBusy flag while a call is pending. After a post succeeds, the page reloads
 * the list and opens a modal confirmation.
 */
using WellaTor.Models;
using WellaTor.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RhRequest : ContentPage
    {
        ObservableCollection<RhRequests> oRhRequests;
        /// <summary>
        /// Two-way bindable property, so XAML bound to the page can react to isNotBusy.
        /// </summary>
        public static readonly BindableProperty isNotBusyProperty = 
            BindableProperty.Create("isNotBusy", typeof(bool), typeof(RhRequest), null, BindingMode.TwoWay);
        public bool isNotBusy
        {
            get { return (bool)GetValue(isNotBusyProperty); }
            set { SetValue(isNotBusyProperty, value); }
        }
        public RhRequest()
        {
            InitializeComponent();
            // The page is its own binding context, so bindings to isNotBusy resolve here.
            BindingContext = this ;            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            GetUserRhRequest();
        }

        /// <summary>
        /// This method is async void, so callers continue without waiting for the load to finish.
        /// </summary>
        public async void GetUserRhRequest()
        {
            var requestService = new RhRequestService();

            try
            {
                TurnOnOff(true);
                var requests = await requestService.GetUserRhRequest(User.employeeNumber);
                oRhRequests = new ObservableCollection<RhRequests>(requests);
                lstRhUserRequest.ItemsSource = oRhRequests;
               
                TurnOnOff(false);
            }
            catch (HttpRequestException)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception e)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", e.Message, "OK");
            }
        }

        /// <summary>
        /// true shows the spinner and sets isNotBusy to false; false does the reverse.
        /// </summary>
        public void TurnOnOff(bool onOff) {

            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
            isNotBusy = !onOff;
        }

        private async void BtnRequireToHr_Clicked(object sender, EventArgs e)
        {
            var rhRequest = new RhRequests();
            var oService = new RhRequestService();

            try
            {
                if (lstRhUserRequest.SelectedItem == null)
                {
                    await DisplayAlert("Aviso", "Seleccione un elemento de la lista", "OK");
                    return;
                }

                // If the selected item is not an RhRequests, this is null and the status check
                // throws into the catch below.
                var selectedItem = lstRhUserRequest.SelectedItem as RhRequests;

                // Stops a second request while one for this item is already sent or in progress.
                if (selectedItem.status ==  AppConstants.STATUS_RH_REQUEST_EN_PROGRESO ||  selectedItem.status == AppConstants.STATUS_RH_REQUEST_ENVIADO)
                {
                    await DisplayAlert("Aviso", "Existe una peticion activa para la opción seleccionada.", "OK");
                    return;
                }

                 TurnOnOff(true);

                // Only the type, item id and creator are copied into the new request.
                rhRequest.requestType = selectedItem.requestType;
                rhRequest.rhItemId = selectedItem.rhItemId;
                rhRequest.createdBy = User.employeeNumber;

                await oService.PostRhRequest(rhRequest);
                 
                TurnOnOff(false);

                GetUserRhRequest();

                // Request types containing "Carta" get the wording for a document request.
                if (rhRequest.requestType.Contains("Carta"))
                {
                    await Navigation.PushModalAsync(new MessagePage("Confirmación de requerimiento", string.Format("La petición del documento {0} ha sido enviado a Recursos Humanos, se te notificará del estatus de tu requerimiento por esta plataforma.",  rhRequest.requestType)));
                }
                else {
                    await Navigation.PushModalAsync(new MessagePage("Confirmación de requerimiento", string.Format("La petición de {0} ha sido enviada a Recursos Humanos,se te notificará del estatus de tu requerimiento por esta plataforma.",  rhRequest.requestType)));
                }
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        private void LstRhUserRequest_Refreshing(object sender, EventArgs e)
        {
            GetUserRhRequest();
            // Runs before the async reload finishes; the spinner shows the load in progress
            // instead.
            lstRhUserRequest.IsRefreshing = false;
        }
    }
}
