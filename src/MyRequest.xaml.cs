/*
 * Page that fetches the user's service requests each time it appears and binds them to a list.
 * Typing in the search box narrows that list by request type. GetMyRequest stores the fetched list
 * in myServices, which the search handler filters. TurnOnOff switches the loading indicator and
 * isNotBusy together around the fetch.
 */
using WellaTor.Models;
using WellaTor.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyRequest : ContentPage
    {
        public static readonly BindableProperty isNotBusyProperty = BindableProperty.Create(nameof(isNotBusy), typeof(bool), typeof(MyRequest), null, BindingMode.OneWay);
        public bool isNotBusy
        {
            get { return (bool)GetValue(isNotBusyProperty); }
            set { SetValue(isNotBusyProperty, value); }
        }
        public List<MyRequestServ> myServices { get; set; }
        public MyRequest()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The page is refetched on every appearance, so coming back to it replaces any
            // filtered view.
            GetMyRequest();
        }

        private async void SbSolicitud_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Filtering is skipped until a fetch has filled myServices; with a null or empty
                // list the shown items stay as they are.
                if (myServices != null)
                {
                    if (myServices.Count > 0)
                    {
                        // The typed text is upper-cased but stored types are not, so typing "rep"
                        // matches only types containing "REP"; an empty search matches every item.
                        lstMyRequest.ItemsSource = myServices.Where(o => o.requestType.Contains(sbSolicitud.Text.ToUpper()));
                    }
                }
            }
            catch (HttpRequestException)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("", ex.Message, "OK");
            }
        }

        public async void GetMyRequest()
        {
            MyRequestService myRequestService = new MyRequestService();
            try
            {
                TurnOnOff(true);
                // OnAppearing does not wait for this async void call, so the page shows before the
                // data arrives.
                myServices = await myRequestService.GetMyServices();
                lstMyRequest.ItemsSource = myServices;
                TurnOnOff(false);
            }
            catch (HttpRequestException)
            {
                // Both failure paths hide the indicator before alerting, so the page is not left
                // busy.
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (System.Exception exc)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", exc.Message, "OK");
            }
        }

        /// <summary>
        /// Passing true shows and spins the indicator and clears isNotBusy; false reverses all
        /// three.
        /// </summary>
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
            isNotBusy = !onOff;
        }
    }
}
