/*
 * A page that fetches a menu list from MenuAppService for AppConstants.RH_MENU each time it
 * appears, and whose button handlers push other pages. TurnOnOff drives the aiLoading indicator
 * and the bindable isNotBusy property together. BtnFon_Clicked reads the menuAppRh list that
 * OnAppearing fills, so it can check whether its option is enabled. Every handler shows failures
 * as an alert: HttpRequestException gets AppConstants.ERR_API_CALL, and any other exception gets
 * its own message.
 */
using WellaTor.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RhMenu : ContentPage
    {
        /// <summary>
        /// Backs isNotBusy so that XAML bindings update whenever TurnOnOff changes it; the binding
        /// flows one way, from the page to the view.
        /// </summary>
        public static readonly BindableProperty isNotBusyProperty = BindableProperty.Create("isNotBusy", typeof(bool), typeof(RhMenu), null, BindingMode.OneWay);
        public bool isNotBusy
        {
            set { base.SetValue(isNotBusyProperty, value); }
            get { return (bool)base.GetValue(isNotBusyProperty); }
        }
        /// <summary>
        /// Holds the entries from the last successful GetMenu call. It starts empty, so a lookup
        /// made before the first fetch completes, or after a failed fetch, finds nothing.
        /// </summary>
        public List<MenuApp> menuAppRh = new List<MenuApp>();

        public RhMenu()
        {
            InitializeComponent();
            // Making the page its own binding context lets XAML bind directly to isNotBusy.
            BindingContext = this;
        }

        /// <summary>
        /// Runs on every appearance, so coming back from a pushed page fetches the menu again. The
        /// indicator is switched off on the success path and in both catch branches.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                TurnOnOff(true);
                await GetMenu();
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

        public async Task GetMenu()
        {
            Services.MenuAppService menusService = new Services.MenuAppService();
            // Replaces the whole list with the service result rather than merging into it.
            menuAppRh = await menusService.GetMenuToShow(AppConstants.RH_MENU);
        }

        /// <summary>
        /// Passing true shows and spins the indicator and sets isNotBusy to false; passing false
        /// reverses all three.
        /// </summary>
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
            isNotBusy = !onOff;
        }
        #region CLICK
        
        private async void BtnCal_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The CARD_SAN handler below differs only in the constant passed to InfoModal.
                await Navigation.PushAsync(new InfoModal(AppConstants.CARD_CAL));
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
        private async void BtnSan_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new InfoModal(AppConstants.CARD_SAN));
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

        private async void BtnTraRep_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new RhRequest());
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
        private async void BtnFon_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Find returns the first entry whose menuOption matches, or null when no entry
                // matches.
                var findFonacot = menuAppRh.Find(x => x.menuOption == AppConstants.RH_MENU_FONACOT);
                // The option counts as enabled only when isEnabled is exactly the string "1". Any
                // other value, or a missing entry, shows the not-available notice instead of
                // navigating.
                if (findFonacot != null && findFonacot.isEnabled == "1")
                {
                    TurnOnOff(true);
                    // The indicator stays on until the push completes, and is then turned off on
                    // the next line.
                    await Navigation.PushAsync(new FonacotSchedule());
                    TurnOnOff(false);
                }
                else
                {
                    await this.DisplayAlert("Aviso", "Por el momento esta opción no esta disponible", "OK");
                }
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

        private async void BtnMyrequirements_Clicked(object sender, EventArgs e)
        {
            try
            {
                // As in BtnFon_Clicked, the busy state spans the navigation and is cleared when it
                // finishes or fails.
                TurnOnOff(true);
                await Navigation.PushAsync(new MyRequest());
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
        #endregion
    }
}
