/*
 * Shows instruction text for one of two card kinds and loads it each time the page appears. The
 * constructor reduces the card key to one of two values, OnAppearing calls GetInstructions, and
 * TurnOnOff shows the loading indicator around the request.
 */
using WellaTor.Services;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoModal : ContentPage
    {
        public string typeOfMessage { get; set; }
        public InfoModal(string typeOfMessage)
        {
            InitializeComponent();
            // Any value other than "CARD_CALIMAX", including null or a different casing, maps to
            // "CARD_SANTANDER", so the service only ever receives one of these two keys.
            this.typeOfMessage = typeOfMessage == AppConstants.CARD_CAL ? AppConstants.CARD_CAL : AppConstants.CARD_SAN;
        }
        /// <summary>
        /// Runs on every appearance, so the text is requested again each time the page is shown.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                TurnOnOff(true);
                await GetInstructions();
                TurnOnOff(false);
            }
            catch (HttpRequestException)
            {
                TurnOnOff(false);
                await this.DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await this.DisplayAlert("Error", ex.Message, "OK");
            }
        }
        public async Task GetInstructions()
        {
            var service = new RhRequestService();
            lblTitle.Text = await service.GetInstructions(typeOfMessage);
        }
        /// <summary>
        /// Sets both running and visibility, so the indicator is hidden, not just stopped.
        /// </summary>
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
        }
    }
}
