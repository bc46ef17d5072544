/*
 * Shows terms-and-conditions text fetched from a login service, re-fetching it each time the page
 * appears. TurnOnOff runs a loading indicator around the request and sets IsNotBusy to its
 * opposite, and every failure path resets it before showing an alert. Accepting opens the
 * instructions page.
 */
using WellaTor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsCond : ContentPage {
        public static readonly BindableProperty IsNotBusyProperty = BindableProperty.Create("IsNotBusy", typeof(bool), typeof(TermsCond), null, BindingMode.TwoWay);
        public bool IsNotBusy {
            get {
                return (bool)GetValue(IsNotBusyProperty);
            }
            set {
                SetValue(IsNotBusyProperty, value);
            }
        }
        public TermsCond() {
            InitializeComponent();
            // The page is its own binding source, so its markup can bind to IsNotBusy.
            BindingContext = this;
        }
        /// <summary>
        /// Runs on every appearance, so returning to this page repeats the request.
        /// </summary>
        protected override async void OnAppearing() {
            LoginService loginServ = new LoginService();
            try {
                TurnOnOff(true);
                lblTermsConditions.Text = await loginServ.TermsConditions();
                // Only reached on success; each catch branch clears the busy state itself.
                TurnOnOff(false);
            }
            catch (System.Net.Http.HttpRequestException) {
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (System.Exception exc) {
                TurnOnOff(false);
                await DisplayAlert("Error", exc.Message, "OK");
            }
        }
        private async void BtnAccept_Clicked(object sender, System.EventArgs e) {
            try {
                await Navigation.PushAsync(new Instructions());
            }
            catch (System.Net.Http.HttpRequestException) {
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (System.Exception exc) {
                TurnOnOff(false);
                await DisplayAlert("Error", exc.Message, "OK");
            }
        }
        /// <summary>
        /// Passing true shows and starts the spinner and makes IsNotBusy false; false reverses all
        /// three.
        /// </summary>
        public void TurnOnOff(bool onOff) {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
            IsNotBusy = !onOff;
        }
    }
}
