/*
 * Shows one week of menu entries fetched per employee number and date, one label per dishType,
 * with seven day labels that select which day is loaded. On appearing, the page awaits the
 * navigation service call, fills daysOfTheWeek with Monday through Sunday of the current week,
 * loads today's entries and highlights today's label. Each day's tap handler highlights its label
 * and loads the date at its index in daysOfTheWeek. While a load runs, TurnOnOff shows the
 * activity indicator and clears the bindable isNotBusy flag.
 */
using WellaTor.Models;
using WellaTor.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FxDinner : ContentPage
    {
        //Create (Is)NotBusy property
        //https://docs.microsoft.com/en-us/xamarin/xamarin-forms/data-binding/data-binding-basics#data_bindings_in_xaml
        public static readonly BindableProperty isNotBusyProperty = BindableProperty.Create(
            propertyName: "isNotBusy",
            returnType: typeof(bool),
            declaringType: typeof(FxDinner),
            defaultValue: null);

        /// <summary>
        /// Only TurnOnOff writes this, always as the inverse of the loading state, so XAML bindings
        /// see false while a request is running.
        /// </summary>
        public bool isNotBusy
        {
            get { return (bool)GetValue(isNotBusyProperty); }
            set => SetValue(isNotBusyProperty, value);
        }

        private NavigationAppService servApp = new NavigationAppService();
        /// <summary>
        /// Holds the seven dates built by GetWeek, with index 0 as Monday and 6 as Sunday. The tap
        /// handlers and the IndexOf call in OnAppearing depend on that order.
        /// </summary>
        private List<DateTime> daysOfTheWeek = new List<DateTime>();

        public FxDinner()
        {
            InitializeComponent();
        }

        public void GetWeek()
        {
            // Clearing first keeps the list at exactly seven entries when the page appears again.
            daysOfTheWeek.Clear();
            DateTime today = DateTime.Today;
            // DayOfWeek counts Sunday as 0, so (day + 6) % 7 gives the days since Monday. For
            // example, Wednesday (3) gives 9 % 7 = 2 days back, and Sunday (0) gives 6 days back.
            DateTime start = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            daysOfTheWeek.Add(start);

            for (int i = 1; i < 7; i++)
            {
                DateTime next = start.AddDays(i);
                daysOfTheWeek.Add(next);
            }
        }

        /// <summary>
        /// Because SetNavigation is awaited first, an exception there skips GetWeek and leaves
        /// daysOfTheWeek as it was.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                await SetNavigation();
                GetWeek();
                // GetDinnerByDate is not awaited and catches its own errors, so this try block
                // only sees failures raised before its first await.
                GetDinnerByDate(DateTime.Now.ToString("dd-MM-yyyy"));
                // The week was built from DateTime.Today, so today's date is in the list. Its
                // index equals the days since Monday, which matches the cases in ChangeLabelColor.
                var day = daysOfTheWeek.IndexOf(DateTime.Now.Date);
                ChangeLabelColor(day);
            }
            catch (HttpRequestException)
            {
                // Hides the indicator before the alert in case a load had already switched it on.
                TurnOnOff(false);
                //Brief alert popup
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        public async Task SetNavigation()
        {
            await servApp.SetNavigation(User.employeeNumber, AppConstants.MODULE_COMEDOR);
        }

        public async void GetDinnerByDate(string date)
        {
            DinnerService serviceDinner = new DinnerService();
            try
            {
                TurnOnOff(true);
                // Removing the old labels before the request means the previous day's menu
                // disappears while the new one loads.
                stackMenu.Children.Clear();
                var listDinner = await serviceDinner.GetDinnerByDate(User.employeeNumber, date);
                FormattedString formatString;
                // Grouping and taking First gives one item per distinct dishType, in order of
                // first appearance. For example, types A, B, A yield two labels: A listing items 1
                // and 3, then B listing item 2.
                foreach (var firstOfType in listDinner.GroupBy(d => d.dishType).Select(g => g.First()).ToList())
                {
                    formatString = new FormattedString();
                    Label lblDinnerName = new Label();
                    lblDinnerName.HorizontalTextAlignment = TextAlignment.Center;
                    // The bold white span is the heading, and the plain spans that follow are the
                    // descriptions of that type, each ending in a line break.
                    formatString.Spans.Add(new Span
                    {
                        FontSize = 14,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.White,
                        Text = firstOfType.dishType + "\n"
                    });
                    // Collects every item sharing the representative's dishType, including the
                    // representative itself.
                    foreach (var dish in listDinner.Where(d => d.dishType == firstOfType.dishType).ToList())
                    {
                        formatString.Spans.Add(new Span
                        {
                            TextColor = Color.White,
                            Text = dish.dinnerDescription + "\n"
                        });
                    }
                    lblDinnerName.FormattedText = formatString;
                    stackMenu.Children.Add(lblDinnerName);
                }
                // Runs only after every label is added. The catch blocks below also reset the
                // indicator, so a failed load does not leave the page busy.
                TurnOnOff(false);
            }
            catch (HttpRequestException)
            {
                TurnOnOff(false);
                //Brief alert popup
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Passing true shows and runs the spinner and sets isNotBusy to false. Passing false
        /// reverses all three.
        /// </summary>
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
            isNotBusy = !onOff;
        }

        /// <summary>
        /// Index 0 is Monday. The try block catches synchronous failures, such as indexing
        /// daysOfTheWeek before GetWeek has filled it. Request errors are handled inside
        /// GetDinnerByDate.
        /// </summary>
        async void TapGestureRecognizerMonday_Tapped(Object sender, EventArgs e)
        {
            try
            {
                ChangeLabelColor(0);
                GetDinnerByDate(daysOfTheWeek[0].ToString("dd-MM-yyyy"));

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Same flow as the Monday handler, using index 1.
        /// </summary>
        async void TapGestureRecognizeTuesday_Tapped(Object sender, EventArgs e)
        {
            try
            {
                //Change select label style
                ChangeLabelColor(1);
                GetDinnerByDate(daysOfTheWeek[1].ToString("dd-MM-yyyy"));

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Same flow, using index 2.
        /// </summary>
        async void TapGestureRecognizeWed_Tapped(Object sender, EventArgs e)
        {
            try
            {
                //Change select label style
                ChangeLabelColor(2);
                GetDinnerByDate(daysOfTheWeek[2].ToString("dd-MM-yyyy"));

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Same flow, using index 3.
        /// </summary>
        async void TapGestureRecognizerThu_Tapped(Object sender, EventArgs e)
        {
            try
            {
                //Change select label style
                ChangeLabelColor(3);
                GetDinnerByDate(daysOfTheWeek[3].ToString("dd-MM-yyyy"));

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Same flow, using index 4.
        /// </summary>
        async void TapGestureRecognizerFry_Tapped(Object sender, EventArgs e)
        {
            try
            {
                //Change select label style
                ChangeLabelColor(4);
                GetDinnerByDate(daysOfTheWeek[4].ToString("dd-MM-yyyy"));

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Same flow, using index 5.
        /// </summary>
        async void TapGestureRecognizerSat_Tapped(Object sender, EventArgs e)
        {
            try
            {
                //Change select label style
                ChangeLabelColor(5);
                GetDinnerByDate(daysOfTheWeek[5].ToString("dd-MM-yyyy"));

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Same flow, using index 6, the last entry of the week.
        /// </summary>
        async void TapGestureRecognizerSun_Tapped(Object sender, EventArgs e)
        {
            try
            {
                //Change select label style
                ChangeLabelColor(6);
                GetDinnerByDate(daysOfTheWeek[6].ToString("dd-MM-yyyy"));

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Resets all seven labels to white and then colours only the selected one. A value outside
        /// 0 to 6, such as -1 from IndexOf, falls to the default case and leaves every label white.
        /// </summary>
        public void ChangeLabelColor(int dayInt)
        {
            lblMonday.TextColor = Color.White;
            lblTuesday.TextColor = Color.White;
            lblWednesday.TextColor = Color.White;
            lblThursday.TextColor = Color.White;
            lblFriday.TextColor = Color.White;
            lblSaturday.TextColor = Color.White;
            lblSunday.TextColor = Color.White;

            switch (dayInt)
            {
                case 0:
                    lblMonday.TextColor = Color.HotPink;
                    break;
                case 1:
                    lblTuesday.TextColor = Color.HotPink;
                    break;
                case 2:
                    lblWednesday.TextColor = Color.HotPink;
                    break;
                case 3:
                    lblThursday.TextColor = Color.HotPink;
                    break;
                case 4:
                    lblFriday.TextColor = Color.HotPink;
                    break;
                case 5:
                    lblSaturday.TextColor = Color.HotPink;
                    break;
                case 6:
                    lblSunday.TextColor = Color.HotPink;
                    break;
                default:
                    break;
            }
        }
    }
}
