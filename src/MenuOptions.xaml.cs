/*
 * Main menu page for a Xamarin.Forms Shell app. On its first successful appearance it reads the
 * general menu configuration, registers the device's push token for the current employee, checks
 * the questionnaire status, and opens a rating page when an order is waiting for a rating. Most
 * button handlers record the visit through NavigationAppService and then route through Shell.
 * TurnOnOff is the shared busy state: it drives the aiLoading spinner and isNotBusy. Each handler
 * reports HttpRequestException with a fixed message and any other exception with its own message.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using WellaTor.Models;
using WellaTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;
using Device = Xamarin.Forms.Device;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuOptions : ContentPage
    {
        /// <summary>
        /// Backing store for isNotBusy. It is two-way so that a XAML binding can also write the
        /// value back to the page.
        /// </summary>
        public static readonly BindableProperty isNotBusyProperty = BindableProperty.Create(nameof(isNotBusy), typeof(bool), typeof(MenuOptions), null, BindingMode.TwoWay);
        public static readonly BindableProperty isQuestionaryVisibleProperty = BindableProperty.Create(nameof(isQuestionaryVisible), typeof(bool), typeof(MenuOptions), null, BindingMode.TwoWay);
        /// <summary>
        /// The wrappers go through GetValue/SetValue, so changes raise property notifications that
        /// bindings react to. A plain field would not update the UI.
        /// </summary>
        public bool isNotBusy { get => (bool)GetValue(isNotBusyProperty); set => SetValue(isNotBusyProperty, value); }
        public bool isQuestionaryVisible { get => (bool)GetValue(isQuestionaryVisibleProperty); set => SetValue(isQuestionaryVisibleProperty, value); }
        /// <summary>
        /// Set only after the token registration and questionnaire check succeed. If either throws,
        /// it stays false and the next appearance retries the whole startup sequence.
        /// </summary>
        public bool isLoaded;
        public MenuOptions()
        {
            InitializeComponent();
            // The page is its own binding source, so XAML bindings resolve directly against
            // isNotBusy and isQuestionaryVisible.
            BindingContext = this;
            isNotBusy = true;
            // On iOS the questionnaire starts hidden until the menu configuration enables it in
            // OnAppearing. On other platforms it is visible from the start and never changed.
            if (Device.RuntimePlatform == Device.iOS)
            {
                isQuestionaryVisible = false;
            }
            else
            {
                isQuestionaryVisible = true;
            }
        }
        /// <summary>
        /// async void is required by the override, so exceptions cannot reach a caller. Every
        /// failure is caught here and shown as an alert instead.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Stops repeated server calls when the user returns to this page after a
                // successful load.
                if (isLoaded) return;

                var questService = new AcsQuestionaryVwService();
                var appMenuService = new MenuAppService();
                var fireService = new FireService();
                var rateService = new RatingService();
                DinnerOrder pendingRatingOrder = new DinnerOrder();
                
                var fire = DependencyService.Get<IFire>();
                string tokenFirebase = string.Empty;
                Fire fireUser = new Fire();

                // Only the questionnaire entry of the returned menu list is inspected. The other
                // entries are ignored here.
                var lstMenuApp = await appMenuService.GetMenuToShow(AppConstants.MENUGRAL);

                foreach (var itemMenu in lstMenuApp)
                {
                    if (itemMenu.menuOption == AppConstants.MODULE_QUESTIONARY)
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            // Only the exact string "0" hides the option. For example, "1", an
                            // empty string or null all make it visible.
                            isQuestionaryVisible = itemMenu.isEnabled == "0" ? false : true;
                        }
                    }
                }

                // Android awaits a fresh token fetch. Every other platform reads an already stored
                // token synchronously.
                if (Device.RuntimePlatform == Device.Android)
                {
                    tokenFirebase = await fire.GetTokenFireBaseToken();
                }
                else
                {
                    tokenFirebase = fire.GetTokenFromProperties();
                }

                fireUser.token = tokenFirebase;
                fireUser.user = User.employeeNumber;

                // The spinner covers only the token registration and the questionnaire check. The
                // alert and the rating lookup below run without it.
                TurnOnOff(true);
                await fireService.SetTokenFireBase(fireUser);
                int isUserHasQuestionary = await questService.GetUsrHasQuestionary();
                TurnOnOff(false);

                // Marked loaded before the welcome message and rating lookup. A failure in those
                // later calls therefore does not cause a reload on the next appearance.
                isLoaded = true;

                // A result of 0 shows the initial message from the server: Attribute1 is the title
                // and Attribute2 the body. Any other value skips it.
                if (isUserHasQuestionary == 0)
                {
                    Parameter initialMessage = await questService.GetInitialMessage();
                    await DisplayAlert(initialMessage.Attribute1, initialMessage.Attribute2, "OK");
                }

                // The order awaiting a rating, if any, opens the rating page.
                pendingRatingOrder = await rateService.GetPendingRate();
                // An ID above 0 marks a real pending order, so an order with ID 0 opens nothing.
                // The rating page is modal and stays above the Shell until it is dismissed.
                if (pendingRatingOrder.dinnerHdrID > 0)
                {
                    await Navigation.PushModalAsync(new FxEatsRate(pendingRatingOrder));
                }
            }
            catch (HttpRequestException)
            {
                // Turns off the spinner here because a failure between the two TurnOnOff calls
                // would otherwise leave it running and the page marked busy.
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
        /// Records the module visit before navigating. If SetNavigation throws, GoToAsync never
        /// runs and the user stays on this page with an error.
        /// </summary>
        private async void BtnMyInfo_Clicked(object sender, EventArgs e)
        {
            NavigationAppService appNavigationService = new NavigationAppService();

            try
            {
                TurnOnOff(true);
                await appNavigationService.SetNavigation(User.employeeNumber, AppConstants.MODULE_MIINFORMACION);
                await Shell.Current.GoToAsync("miinformacion");
                TurnOnOff(false);
            }
            catch (HttpRequestException)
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
        /// Unlike the other module buttons, it navigates without recording the visit first.
        /// </summary>
        private async void BtnSugest_Clicked(object sender, EventArgs e)
        {
            try
            {
                TurnOnOff(true);
                await Shell.Current.GoToAsync("suggestions");
                TurnOnOff(false);
            }
            catch (HttpRequestException)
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

        private async void BtnDinner_Clicked(object sender, EventArgs e)
        {
            NavigationAppService appNavigationService = new NavigationAppService();

            try
            {
                TurnOnOff(true);
                await appNavigationService.SetNavigation(User.employeeNumber, AppConstants.MODULE_COMEDOR);
                await Shell.Current.GoToAsync("comedor");
                TurnOnOff(false);
            }
            catch (HttpRequestException)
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

        private async void BtnTransp_Clicked(object sender, EventArgs e)
        {
            NavigationAppService appNavigationService = new NavigationAppService();

            try
            {
                TurnOnOff(true);
                await appNavigationService.SetNavigation(User.employeeNumber, AppConstants.MODULE_TRANSPORTE);
                await Shell.Current.GoToAsync("transportemenu");
                TurnOnOff(false);
            }
            catch (HttpRequestException)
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

        private async void BtnHr_Clicked(object sender, EventArgs e)
        {
            NavigationAppService appNavigationService = new NavigationAppService();

            try
            {
                TurnOnOff(true);
                await appNavigationService.SetNavigation(User.employeeNumber, AppConstants.MODULE_SERVICIOS);
                await Shell.Current.GoToAsync("rhmenu");
                TurnOnOff(false);
            }
            catch (HttpRequestException)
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

        private async void BtnLife_Clicked(object sender, EventArgs e)
        {
            NavigationAppService appNavigationService = new NavigationAppService();

            try
            {
                // A null or "0" player flag shows a notice without touching the spinner. "1"
                // records the visit and opens the route. Any other value does nothing.
                if (User.isPlayer == "0" || User.isPlayer is null)
                {
                    await DisplayAlert("Dalbero Life", "Muy pronto, esperalo.", "OK");

                }
                else if (User.isPlayer == "1")
                {
                    TurnOnOff(true);
                    await appNavigationService.SetNavigation(User.employeeNumber, AppConstants.TRIBU_MOD);
                    await Shell.Current.GoToAsync("tribu");
                    TurnOnOff(false);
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
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        public async void BtnCuestionario_Clicked(object sender, EventArgs e)
        {
            try
            {
                NavigationAppService appNavigationService = new NavigationAppService();
                TurnOnOff(true);
                await appNavigationService.SetNavigation(User.employeeNumber, AppConstants.MODULE_QUESTIONARY);
                // The "///" prefix makes this an absolute Shell route, so the questionnaire
                // replaces the navigation stack instead of being pushed onto it.
                await Shell.Current.GoToAsync("///questionary");
                TurnOnOff(false);
            }
            catch (HttpRequestException)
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

        public async void BtnNews_Clicked(object sender, EventArgs e)
        {
            try
            {
                NavigationAppService appNavigationService = new NavigationAppService();
                TurnOnOff(true);
                await appNavigationService.SetNavigation(User.employeeNumber, AppConstants.MODULE_NEWS);
                // Passes data=0 as a query parameter to the news page.
                await Shell.Current.GoToAsync("noticias?data=0");
                TurnOnOff(false);
            }
            catch (HttpRequestException)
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
        /// Returns Granted at once. On iOS, Denied is returned without prompting, and Unknown
        /// triggers a request. On Android, the request runs only when no rationale is due; for
        /// example, Denied with ShouldShowRationale true is returned unchanged.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestLocationPermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>();

            if (status == PermissionStatus.Granted)
                return status;

            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return status;
            }

            if (status == PermissionStatus.Unknown && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                if (Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>() == false)
                {
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }
            }

            return status;
        }

        /// <summary>
        /// Single switch for the busy state. For example, true starts and shows aiLoading and sets
        /// isNotBusy to false; false reverses both.
        /// </summary>
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
            isNotBusy = !onOff;
        }
        /// <summary>
        /// Navigates without recording the visit and without showing the spinner. The catch blocks
        /// still reset the busy state before showing the alert.
        /// </summary>
        private async void BtnNotification_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Shell.Current.GoToAsync("notificaciones");
            }
            catch (HttpRequestException)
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
    }
}
