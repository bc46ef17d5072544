/*
 * Code-behind for a meal-ordering page that loads the week's dishes, pickup places and meal
 * options, lets the user browse dishes grouped by day and place one order. OnAppearing loads the
 * data once, and Filter rebuilds the grouped day list for one meal type, storing that type in
 * Preferences so the next visit reopens on it. Choosing a dish sets DishSelected. The buy button
 * swaps the dish panel for the order panel after a check query, and the order button validates the
 * pickers and posts a DinnerOrder. Clean swaps the panels back.
 */
using WellaTor.Models;
using WellaTor.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BelretorEats : ContentPage
    {
        /// <summary>
        /// Lista de los horarios disponibles para la compra de comida.
        /// </summary>
        public List<string> horaries { get; set; }
        /// <summary>
        /// Coleccion de las opciones (Incluir guarnicion, etc...)
        /// </summary>
        public ObservableCollection<DinnerMenuOptions> dinnerOptionsList { get; set; }
        /// <summary>
        /// Coleccion de los platillos de un dia de la semana.
        /// </summary>
        public ObservableCollection<WeeklyMenuList> FilteredMenu { get; set; }
        /// <summary>
        /// Coleccion de los platillos de una semana.
        /// </summary>
        public List<WeeklyMenu> WeeklyMenuObj { get; set; }
        /// <summary>
        /// Horario que se esta seleccionando para la compra de la comida.
        /// </summary>
        public string Horario { get; set; }
        /// <summary>
        /// Cached result of GetUserChecked: null until queried, and 1 means the user's check has
        /// been consumed and ordering is blocked.
        /// </summary>
        public int? hasChecked;
        /// <summary>
        /// Set only after a fully successful load, so OnAppearing loads once per page instance, but
        /// a load that threw runs again on the next appearance.
        /// </summary>
        public bool hasLoaded;
        #region Bindable Properties
        /// <summary>
        /// Bandera de que si hay un platillo seleccionado.
        /// </summary>
        public static readonly BindableProperty DishSelectedProperty =
            BindableProperty.Create("DishSelected", typeof(bool), typeof(BelretorEats), null, BindingMode.OneWay);

        /// <summary>
        /// Recomputed by LstMenu_ItemSelected and reset to false by Filter and Clean.
        /// </summary>
        public bool DishSelected
        {
            get { return (bool)GetValue(DishSelectedProperty); }
            set { SetValue(DishSelectedProperty, value); }
        }

        public static readonly BindableProperty IsNotBusyProperty =
            BindableProperty.Create("IsNotBusy", typeof(bool), typeof(BelretorEats), null, BindingMode.OneWay);

        public bool IsNotBusy
        {
            get { return (bool)GetValue(IsNotBusyProperty); }
            set { SetValue(IsNotBusyProperty, value); }
        }
        #endregion
        /// <summary>
        /// BindingContext is the page itself, so XAML bindings resolve against its own properties
        /// such as DishSelected. The dish image starts on the server's default picture until a dish
        /// is chosen.
        /// </summary>
        public BelretorEats()
        {
            InitializeComponent();
            DishSelected = false;
            BindingContext = this;
            ImgDish.Source = "https://dinnerapi.example:8443/api/ImageServe/GetImageDinner?fileName=defaultimage.jpg";
        }

        protected async override void OnAppearing()
        {
            try
            {
                // Returning early keeps the chosen dish, filter and pickers when the page
                // reappears, for example after the deductions page or the order message.
                if (hasLoaded)
                    return;
                DrinkService drinkService = new DrinkService();
                DinnerService dinnerService = new DinnerService();
                WeeklyMenuService weeklyMenuService = new WeeklyMenuService();
                DinnerMenuOptionsService dinnerMenuOptions = new DinnerMenuOptionsService();


                // The indicator is switched off both on success and in each catch block, so a
                // failed call does not leave it spinning.
                TurnOnOff(true);



                dinnerOptionsList = new ObservableCollection<DinnerMenuOptions>(dinnerMenuOptions.GetMenuOptions());
                // WeeklyMenuObj must be filled before Filter runs, because Filter groups and
                // filters this list.
                WeeklyMenuObj = await weeklyMenuService.GetMenuOfDay();
                pckDinners.ItemsSource = await dinnerService.GetDinner();

                CvMenu.ItemsSource = dinnerOptionsList;
                #region Preferencia del usuario
                // With no stored meal type the page opens on breakfast. Otherwise it reopens on
                // the stored type and preselects the matching option and today's first dish.
                if (String.IsNullOrEmpty(Xamarin.Essentials.Preferences.Get(AppConstants.FAVORITE_FOOD, "")))
                {
                    await Filter(AppConstants.DESAYUNO);
                }
                else
                {
                    string favoriteFoodPref = Xamarin.Essentials.Preferences.Get(AppConstants.FAVORITE_FOOD, "");
                    await Filter(Xamarin.Essentials.Preferences.Get(AppConstants.FAVORITE_FOOD, ""));

                    // The stored value was written upper-cased by CvMenu_SelectionChanged, so the
                    // caption is upper-cased before comparing.
                    DinnerMenuOptions option = dinnerOptionsList.Where(x => x.dinnerMenuOptionCaption.ToUpper() == favoriteFoodPref).FirstOrDefault();
                    CvMenu.ScrollTo(option, null, position: ScrollToPosition.Center, true);
                    CvMenu.SelectedItem = option;

                    foreach (WeeklyMenuList ml in FilteredMenu)
                    {
                        // Filter only adds groups with at least one dish, so ml[0] exists. The
                        // group whose dayNo equals today's DayOfWeek number gets its first dish
                        // selected.
                        if (ml[0].dayNo == (ActualNumberDay()))
                        {
                            LstMenu.SelectedItem = ml[0];
                            break;
                        }
                    }
                }
                #endregion
                #region Configurar la imagen predeterminada
                // Falls back to the default image if something cleared the source during loading.
                if (ImgDish.Source == null)
                {
                    ImgDish.Source = "https://dinnerapi.example:8443/api/ImageServe/GetImageDinner?fileName=defaultimage.jpg";

                }
                #endregion
                hasLoaded = true;
                TurnOnOff(false);
                // The menu still loads outside the ordering window, and this only warns the user.
                if (!AllowedTime())
                {
                    await DisplayAlert("Aviso", "El horario de pedidos es de 08:00 am a 11:00 am", "OK");
                }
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
        /// Cuando se selecciona un item de menu.
        /// </summary>
        private async void LstMenu_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {

                // Reached when the selection is cleared, for example when Filter sets
                // LstMenu.ItemsSource to null.
                if (LstMenu.SelectedItem == null)
                {
                    await DisplayAlert("Aviso", "Selección platillo del menu", "OK");
                }
                else
                {
                    var selectedDish = LstMenu.SelectedItem as WeeklyMenu;
                    ImgDish.Source = $"https://dinnerapi.example:8443/api/ImageServe/GetImageDinner?fileName={selectedDish.src}";
                    // A dish can be ordered only if it is not breakfast, belongs to today and the
                    // time is inside AllowedTime. For example, a lunch dish for Tuesday chosen on
                    // Tuesday at 09:30 sets DishSelected to true, while the same dish at 11:05
                    // sets it to false.
                    if (selectedDish.comida != AppConstants.DESAYUNO &&
                        (selectedDish.dayNo == ActualNumberDay()) && AllowedTime())
                        DishSelected = true;
                    else
                        DishSelected = false;
                }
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
        /// En el evento cambia el horario de comidas.
        /// </summary>
        private async void CvMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var selectedItem = e.CurrentSelection.FirstOrDefault() as DinnerMenuOptions;
                TurnOnOff(true);
                // The caption is upper-cased before filtering, and Filter compares it with each
                // dish's comida value and stores it as the preference.
                await Filter(selectedItem.dinnerMenuOptionCaption.ToUpper());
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
        /// Evento donde el usuario ha seleccionado un platillo.
        /// </summary>
        private async void BtnBuyCar_Clicked(object sender, EventArgs e)
        {
            try
            {
                var dinnerOrderService = new DinnerOrderService();
                // The check is always queried fresh here, and the result is kept in hasChecked so
                // BtnOrder_Clicked can skip the query.
                hasChecked = await dinnerOrderService.GetUserChecked(int.Parse(User.employeeNumber));
                if (this.hasChecked == 1)
                {
                    await DisplayAlert("Aviso", "Tu checada ha sido consumida, no puedes ordenar.", "OK");
                    return;
                }
                // Swaps the dish panel for the order panel, and Clean swaps them back.
                stkDish.IsVisible = false;
                StkOrder.IsVisible = true;
                var selectedDish = LstMenu.SelectedItem as WeeklyMenu;
                lblTitle.Text = selectedDish.dishName;
                lblDesc.Text = selectedDish.dishDescription;
                // exceededPrice is the extra amount on top of the check. The second label formats
                // it as currency using the device culture.
                LblCheck.Text = $"Checada + {selectedDish.exceededPrice}";
                LblPriceExceeded.Text = $"({selectedDish.exceededPrice.ToString("C")} Descuento via nomina)";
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
        /// Evento cancelar el pedido.
        /// </summary>
        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                Clean();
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
        /// Evento cuando el usuario revisa sus deducciones del mes. 
        /// </summary>
        private async void BtnDeductions_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Navigates by the Shell route name, so the route must be registered for this to
                // work.
                await Shell.Current.GoToAsync("deducciones");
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
        /// Evento cuando un platillo de seleccionado.
        /// </summary>
        private async void BtnOrder_Clicked(object sender, EventArgs e)
        {

            try
            {

                DinnerOrderService dinnerOrderService = new DinnerOrderService();
                // Queries the service only if the buy button has not already filled hasChecked
                // during the page's lifetime.
                if (!hasChecked.HasValue)
                {
                    hasChecked = await dinnerOrderService.GetUserChecked(int.Parse(User.employeeNumber));
                }
                if (hasChecked == 1)
                {
                    await DisplayAlert("Aviso", "Tu checada ha sido consumida, no puedes ordenar", "OK");
                    return;
                }
                // Validations run in a fixed order and stop at the first failure: consumed check,
                // then dish, then pickup place, then schedule. The loading indicator is only
                // switched on after all of them pass.
                if (LstMenu.SelectedItem == null)
                {
                    await DisplayAlert("Aviso", "Seleccionar un elemento del menú", "OK");
                    return;
                }
                if (pckDinners.SelectedItem == null)
                {
                    await DisplayAlert("Aviso", "Seleccionar en donde se recojerá el pedido", "OK");
                    return;
                }
                if (pckHorary.SelectedItem == null)
                {
                    await DisplayAlert("Aviso", "Seleccionar un horario", "OK");
                    return;
                }
                Dinner selectedDinner = pckDinners.SelectedItem as Dinner;

                WeeklyMenu selectedDish = LstMenu.SelectedItem as WeeklyMenu;

                TurnOnOff(true);

                // The order is always sent with drinkID 0 and checkUser true. The schedule is the
                // picker's selected text, and the dish and place come from the current selections.
                DinnerOrder dinnerOrder = new DinnerOrder
                {
                    employeeID = Convert.ToInt32(User.employeeNumber),
                    checkUser = true,
                    horario = pckHorary.SelectedItem.ToString(),
                    dishID = selectedDish.dishId,
                    sendToID = selectedDinner.dinnerId,
                    drinkID = 0,
                    createdBy = User.employeeNumber
                };

                // SetOrder returns a string. If it parses as an integer it is the new order
                // number, otherwise the text itself is shown to the user as the message. For
                // example, "1532" produces order #1532.
                var orderId = await dinnerOrderService.SetOrder(dinnerOrder);
                int orderNumber = 0;
                if (int.TryParse(orderId, out orderNumber))
                {
                    var message = $"- Se ha registrado la orden #{orderNumber}.\n - Se ha consumido tu checada. \n - La cantidad de {selectedDish.exceededPrice.ToString("C")} sera descontada vía nómina";
                    var highlight = $"Deberás pasar por ella en el horario({dinnerOrder.horario})";
                    await Navigation.PushModalAsync(new MessagePage("Orden creada", message, highlight));
                }
                else
                {
                    //Error
                    await DisplayAlert("Aviso", orderId, "OK");
                }

                // Runs in both branches, so the page goes back to the dish panel and DishSelected
                // is cleared even when the order was rejected.
                Clean();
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

        #region Metodos privados de utileria.
        /// <summary>
        /// Valida si el horario de comidas esta disponible para elegir un platillo.
        /// </summary>
        /// <returns></returns>
        public bool AllowedTime()
        {
            // Uses local device time. The range includes the start and excludes the end, so
            // 08:00:00 and 10:59:59 are allowed but 11:00:00 is not.
            var now = DateTime.Now.TimeOfDay;
            return now >= new TimeSpan(8, 0, 0) && now < new TimeSpan(11, 0, 0);
        }
        /// <summary>
        /// Obtiene el dia de la semana del dia actual, como entero.
        /// </summary>
        /// <returns></returns>
        public int ActualNumberDay() => (int)DateTime.Now.DayOfWeek;
        /// <summary>
        /// Limpia y regresa al estatus normal del comedor.
        /// </summary>
        public void Clean()
        {
            // Only resets the page state. Picker selections and the selected dish stay as they
            // are.
            Horario = "";
            stkDish.IsVisible = true;
            StkOrder.IsVisible = false;
            DishSelected = false;
        }
        /// <summary>
        /// Filtra el menu de un dia de la semana da acuerdo del tipo de menu.
        /// </summary>
        /// <param name="foodType"></param>
        /// <returns></returns>
        public async Task Filter(string foodType)
        {
            // Stored before filtering, so OnAppearing restores the last chosen type even if it
            // turns out to have no dishes.
            Preferences.Set(AppConstants.FAVORITE_FOOD, foodType);

            LstMenu.ItemsSource = null;

            // Keeps the first dish of each weekDay as that day's representative and orders the
            // days by dayNo. This gives the order and the dayNo of the groups built below.
            IOrderedEnumerable<WeeklyMenu> days = WeeklyMenuObj.GroupBy(x => x.weekDay)
                                                .Select(x => x.First())
                                                .OrderBy(x => x.dayNo);
            FilteredMenu = new ObservableCollection<WeeklyMenuList>();
            foreach (var day in days)
            {
                List<WeeklyMenu> wmList;
                // An empty foodType keeps every dish of the day. Otherwise a dish's comida must
                // match exactly, so case differences exclude it.
                if (String.IsNullOrEmpty(foodType))
                    wmList = WeeklyMenuObj.Where(w => w.weekDay == day.weekDay).OrderBy(w => w.dayNo).ToList();
                else
                    wmList = WeeklyMenuObj.Where(w => w.weekDay == day.weekDay && w.comida == foodType).OrderBy(w => w.dayNo).ToList();

                // Days with no matching dishes get no group, so every group in FilteredMenu holds
                // at least one dish.
                if (wmList.Count != 0)
                {
                    var item = new WeeklyMenuList();
                    item.header = day.weekDay.ToString();
                    item.dayNo = day.dayNo;
                    item.AddRange(wmList);
                    FilteredMenu.Add(item);
                }
            }
            // FilteredMenu is replaced, not cleared, so the list is bound to the new collection
            // here.
            LstMenu.ItemsSource = FilteredMenu;
            if (FilteredMenu.Count == 0)
                await DisplayAlert("Aviso", "No hay platillos configurados para el menu seleccionado", "OK");

            // The list selection is reset by rebinding, so any earlier permission to order no
            // longer applies.
            DishSelected = false;
        }

        /// <summary>
        /// Apaga/ prende el indicador de activado.
        /// </summary>
        /// <param name="onOff"></param>
        public void TurnOnOff(bool onOff)
        {
            // The indicator's visibility and running state are always set together.
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
        }
        #endregion

        private async void pckDinners_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var dinnerService = new DinnerService();

                Dinner dinner = pckDinners.SelectedItem as Dinner;
                // Pickup schedules depend on the pickup place and are looked up by its
                // description. Choosing another place replaces the schedule picker's items.
                this.horaries = await dinnerService.GetHoraries(dinner.dinnerDescription);
                pckHorary.ItemsSource = horaries;
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        private async void pckHorary_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The chosen schedule is not stored here. BtnOrder_Clicked reads
                // pckHorary.SelectedItem directly when building the order.
                Dinner dinner = pckDinners.SelectedItem as Dinner;

            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }


    }
}
