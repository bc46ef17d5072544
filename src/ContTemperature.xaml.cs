/*
 * Shows the temperature readings for Models.User.employeeNumber as a pull-to-refresh list and a
 * column chart. On appearing and on refresh, the page loads each day's first and last temperature
 * into the list, then fetches raw readings to get day labels and builds a new chart from the day
 * list. The chart step reads the day list, so the list load must run first. Each load step catches
 * its own errors, turns off the spinner and shows an alert, so the caller goes on to the next
 * step.
 */
using WellaTor.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WellaTor.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OxyPlot.Axes;
using OxyPlot.Xamarin.Forms;
using OxyPlot.Series;
using OxyPlot;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContTemperature : ContentPage
    {
        /// <summary>
        /// Raw readings from the latest chart build. Only their creation dates and day letters are
        /// used.
        /// </summary>
        public List<AcsTemperature> AcsTemperatureLst { get; set; }
        /// <summary>
        /// Holds the first and last temperature for each day. It is null until the first successful
        /// load, and a later failed load leaves it unchanged because the assignment comes after the
        /// await.
        /// </summary>
        public List<AcsTemperatureDay> AcsTemperatureDayLst { get; set; }
        /// <summary>
        /// Backs IsNotBusy so XAML bindings are notified when TurnOnOff changes it.
        /// </summary>
        public static readonly BindableProperty IsNotBusyProperty =
           BindableProperty.Create("IsNotBusy", typeof(bool), typeof(ContTemperature));
        public bool IsNotBusy
        {
            get { return (bool)GetValue(IsNotBusyProperty); }
            set { SetValue(IsNotBusyProperty, value); }
        }
        public ContTemperature()
        {
            InitializeComponent();
            // Lets the page's XAML bind to the page's own properties, such as IsNotBusy.
            BindingContext = this;
        }

        bool hasAppered = false;
        /// <summary>
        /// Has no try/catch of its own because each load method handles its own errors. The spinner
        /// is turned off here after both loads return.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            TurnOnOff(true);
            await GetCollectionData();
            await GetChartData();
            TurnOnOff(false);
            hasAppered = true;
        }

        /// <summary>
        /// Runs the same load sequence as OnAppearing when the list is pulled down. IsRefreshing is
        /// cleared once the loads complete, which stops the pull indicator.
        /// </summary>
        private async void LstvTemperatures_Refreshing(object sender, EventArgs e)
        {
            try
            {
                TurnOnOff(true);
                await GetCollectionData();
                await GetChartData();
                TurnOnOff(false);

                LstvTemperatures.IsRefreshing = false;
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

        private async Task GetCollectionData()
        {
            try
            {
                AcsTemperatureDayService monitorService = new AcsTemperatureDayService();
                // An exception thrown by this await skips the assignment and the ItemsSource
                // update, so the list keeps showing its previous items.
                AcsTemperatureDayLst = await monitorService.GetAcsMaxMinTemperature(Models.User.employeeNumber);

                LstvTemperatures.ItemsSource = AcsTemperatureDayLst;
            }
            catch (System.Net.Http.HttpRequestException)
            {
                // Stops the spinner before the dialog so it is not left running behind the alert.
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        private async Task GetChartData()
        {
            try
            {
                // With no day list (its load failed and was already alerted) there is nothing to chart.
                if (AcsTemperatureDayLst == null) return;

                AcsTemperatureService service = new AcsTemperatureService();

                PlotModel model = new PlotModel();
                // The "Primer" series holds each day's first temperature and "Ultima" holds its
                // last. The "{0:00}" label format rounds values to two digits, so 36.6 prints as
                // "37" and 7 prints as "07".
                ColumnSeries seriesFirst = new ColumnSeries
                {
                    Title = "Primer",
                    StrokeColor = OxyColors.Black,
                    StrokeThickness = 2,
                    LabelFormatString = "{0:00}",
                    FillColor = OxyColor.FromRgb(0, 92, 178),
                };

                ColumnSeries seriesLast = new ColumnSeries
                {
                    Title = "Ultima",
                    StrokeColor = OxyColors.Black,
                    StrokeThickness = 2,
                    LabelFormatString = "{0:00}",
                    FillColor = OxyColor.FromRgb(106, 183, 255),
                };

                CategoryAxis category = new CategoryAxis
                {
                    Position = AxisPosition.Bottom
                };

                // Sets the visible range to 30 through 50. AbsoluteMinimum 0 keeps panning and
                // zooming from going below zero.
                LinearAxis temperatures = new LinearAxis
                {
                    Position = AxisPosition.Left,
                    Minimum = 30,
                    Maximum = 50,
                    MinimumPadding = .5,
                    MaximumPadding = 0.06,
                    AbsoluteMinimum = 0
                };
                // For example, if today is the 10th, days from the 4th through the 10th are kept
                // and charted in that order.
                var listaCategories = new List<string>();
                var dayLetters = new Dictionary<DateTime, string>();

                model.Title = "";

                // This fetch is only used to get each day's letter. If it throws, the catch below
                // runs and OxyChart keeps its previous model.
                AcsTemperatureLst = await service.GetAcsTemperature();

                // If several readings fall on the same date, the last one listed sets that date's
                // letter.
                foreach (var item in AcsTemperatureLst)
                {
                    // Keeps each day's letter under its date, so two days with the same letter
                    // still get a label each.
                    dayLetters[DateTime.ParseExact(item.creationDate, "M/d/yyyy h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture).Date] = item.firstLetterDay;
                }

                // Keeps days from six days before today through today, so up to seven days. It
                // parses the date with the invariant culture and a fixed "M/d/yyyy hh:mm:ss tt"
                // pattern, so a differently shaped date string throws here. Days are ordered
                // oldest first.
                foreach (var x in AcsTemperatureDayLst.Where(x => DateTime.ParseExact(x.date, "M/d/yyyy hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture).Date >= DateTime.Now.AddDays(-6).Date).ToList().Select(n => new { fDate = DateTime.ParseExact(n.date, "M/d/yyyy hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture), ft = n.firstTemperature, lt = n.lastTemperature }).ToList().OrderBy(x => x.fDate))
                {
                    // The first and last series get one item per day and the axis that day's letter
                    // (blank if no reading of that day came), so column i and label i are one day.
                    seriesFirst.Items.Add(new ColumnItem { Value = x.ft });
                    seriesLast.Items.Add(new ColumnItem { Value = x.lt });
                    listaCategories.Add(dayLetters.TryGetValue(x.fDate.Date, out var letter) ? letter : "");
                }


                // Labels are added in the same order as the columns, so label i sits under column
                // pair i.
                category.Labels.AddRange(listaCategories);
                model.Series.Add(seriesFirst);
                model.Series.Add(seriesLast);
                model.Axes.Add(category);
                model.Axes.Add(temperatures);
                // Assigning a new model replaces the whole chart, so each refresh redraws from
                // scratch instead of adding to the old series.
                OxyChart.Model = model;
            }
            catch (System.Net.Http.HttpRequestException)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                // Shows the exception's own message, for example a FormatException when a date
                // string does not match the expected pattern.
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Passing true shows and starts the activity indicator and sets IsNotBusy to false.
        /// Passing false does the reverse.
        /// </summary>
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
            IsNotBusy = !onOff;
        }
    }
}
