/*
 * Loads the dining types and dish types from DinnerService at the same time when the page is
 * created, showing a loading indicator until both calls finish. The user then picks one item from
 * each list and a date. Next checks both picks, copies the chosen values into a new Dinner and
 * opens CatalogComment with it and the formatted date.
 */
using WellaTor.Models;
using WellaTor.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DinnerIni : ContentPage
    {
        /// <summary>
        /// Stays null until GetDinner succeeds.
        /// </summary>
        ObservableCollection<Dinner> dinners = null;
        /// <summary>
        /// Dish types also arrive as Dinner objects; only their dishType is read later.
        /// </summary>
        ObservableCollection<Dinner> dishTypes = null;
        public DinnerIni()
        {
            InitializeComponent();
            TurnOnOff(true);
            // Each load catches its own exceptions, so WhenAll completes even when a call fails.
            // The continuation runs on the UI context, which the spinner update needs.
            Task.WhenAll(GetDinner(), GetDishType())
                .ContinueWith(t => TurnOnOff(false), TaskScheduler.FromCurrentSynchronizationContext());

        }

        private async void BtnNext_Clicked(object sender, EventArgs e)
        {
            try
            {
                if(lstDinner.SelectedItem ==null)
                {
                    await DisplayAlert("Aviso", "Seleccionar tipo de comedor", "OK");
                    return;
                }
                if (lstDishType.SelectedItem == null)
                {
                    await DisplayAlert("Aviso", "Seleccionar tipo de comida", "OK");
                    return;
                }

                // Both lists are checked above, so these casts only yield null if an item is not a
                // Dinner.
                var dinner = lstDinner.SelectedItem as Dinner;
                var dishType = lstDishType.SelectedItem as Dinner;
                // The dining fields come from the first selection and dishType from the second.
                Dinner param = new Dinner();
                param.dinnerDescription = dinner.dinnerDescription;
                param.dinnerId = dinner.dinnerId;
                param.plantId = dinner.plantId;
                param.dishType = dishType.dishType;
                // The date is passed as a two-digit day, two-digit month and four-digit year,
                // joined by hyphens.
                await Navigation.PushAsync(new CatalogComment(param,dpDate.Date.ToString("dd-MM-yyyy")));
            }
            catch (System.Net.Http.HttpRequestException)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (System.Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        public async Task GetDinner()
        {

            DinnerService service = new DinnerService();
            try
            {
                
                // If the service throws, ItemsSource keeps its previous value and the list stays
                // empty.
                dinners = new ObservableCollection<Dinner>(await service.GetDinner());
                lstDinner.ItemsSource = dinners;
               
                
            }
            catch (System.Net.Http.HttpRequestException)
            {
                // Network failures show the shared API error text instead of the exception
                // message.
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (System.Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        public async Task GetDishType()
        {

            DinnerService service = new DinnerService();
            try
            {

                dishTypes = new ObservableCollection<Dinner>(await service.GetDishType());
                lstDishType.ItemsSource = dishTypes;


            }
            catch (System.Net.Http.HttpRequestException)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (System.Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Toggles running and visibility together so the spinner never spins while hidden.
        /// </summary>
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
        }
    }
}
