/*
 * Runs a two-step rating of a dinner order: the food is rated first, then the service. On
 * appearing, the page loads the rating options for the current step and shows the dish name and
 * image. Each star change on the rating bar runs clickCommand, which shows or hides the complaint
 * options and sets the label for the score. On save, the page posts the stars, the comment and the
 * checked options, then moves from the food step to the service step. After the service step is
 * saved, the modal page closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using WellaTor.Models;
using WellaTor.Services;
using Xamarin.Forms;

namespace WellaTor
{
    public partial class FxEatsRate : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Backs IsNotBusy so XAML can bind to it; it binds one way by default, so changes only
        /// flow from the page to the view.
        /// </summary>
        public static readonly BindableProperty IsNotBusyProperty =
            BindableProperty.Create("IsNotBusy", typeof(bool), typeof(FxEatsRate), null,
                BindingMode.OneWay);

        private string _selectedStar;

        public bool hasLoaded;

        /// <summary>
        /// Holds the options shown in CvOptions and read on save; GetOptions replaces the whole
        /// collection, so CvOptions.ItemsSource is reassigned each time.
        /// </summary>
        private ObservableCollection<RatingOptions> ratingOptions = new ObservableCollection<RatingOptions>();
        public int step { get; set; }
        public DinnerOrder dinnerOrder { get; set; }
        public string commentaries = "";

        /// <summary>
        /// Starts on the food step with the positive food label and five stars selected, matching a
        /// score that keeps the complaint options hidden.
        /// </summary>
        public FxEatsRate(DinnerOrder dinnerOrder)
        {
            if (!hasLoaded)
            {
                InitializeComponent();

                IsNotBusy = true;
                clickCommand = new Command(onClicked);
                // The XAML bindings to clickCommand and IsNotBusy resolve against the page itself, set
                // after both: the page's own PropertyChanged event hides the one SetValue raises.
                BindingContext = this;
                this.dinnerOrder = dinnerOrder;
                step = AppConstants.STEP_ONE_FOOD;
                LblCalif.Text = AppConstants.CALIF_PLATILLO_POS;
                RattingCustomBar.SelectedStarValue = 5;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand clickCommand { get; set; }

        public bool IsNotBusy
        {
            get => (bool) GetValue(IsNotBusyProperty);
            set => SetValue(IsNotBusyProperty, value);
        }

        public string SelectedStar
        {
            get => _selectedStar;
            set
            {
                _selectedStar = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a call from the SelectedStar
        /// setter raises PropertyChanged for "SelectedStar".
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// OnAppearing can run again, for example after a modal page pushed from here closes. The
        /// hasLoaded flag keeps the options, stars and dish from being loaded again, and it is set
        /// only after all of them succeed.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                if (!hasLoaded)
                {
                    await GetOptions();
                    ImgDish.Source = "https://images.example:8443/api/ImageServe/GetImageDinner?fileName=" +
                                     dinnerOrder.srcIma;
                    LblDish.Text = dinnerOrder.dishName;
                    hasLoaded = true;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// This handler runs only on the view side; the score that is saved is read from
        /// RattingCustomBar.SelectedStarValue, not from this parameter.
        /// </summary>
        private async void onClicked(object starValue)
        {
            try
            {
                // starValue is sent by RattingBar as a command parameter. A score of 3 or
                // less shows the complaint options and 4 or 5 hides them. A value that does not
                // parse goes to the alert below.
                if (int.Parse(starValue.ToString()) <= 3)
                {
                    CvOptions.IsVisible = true;
                    if (step == AppConstants.STEP_ONE_FOOD)
                        LblCalif.Text = AppConstants.CALIF_PLATILLO_NEG;
                    else
                        LblCalif.Text = AppConstants.CALIF_SERVICE_NEG;
                }
                else
                {
                    CvOptions.IsVisible = false;
                    if (step == AppConstants.STEP_ONE_FOOD)
                        LblCalif.Text = AppConstants.CALIF_PLATILLO_POS;
                    else
                        LblCalif.Text = AppConstants.CALIF_SERVICE_POS;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        private async void BtnComentaries_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Comments are cleared each time the comments page opens and after the food rating
                // is saved, so each rating carries only the comment written for it.
                commentaries = "";
                await Navigation.PushModalAsync(new FxComentaries(this,
                    "https://images.example:8443/api/ImageServe/GetImageDinner?fileName=" +
                    dinnerOrder.srcIma));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Saves the rating for the current step, with the service type taken from the step and the
        /// comment from the comments page.
        /// </summary>
        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                var rating = new RatingView();
                var server = new RatingService();

                TurnOnOff(true);
                rating.rating = RattingCustomBar.SelectedStarValue;
                rating.createdBy = User.employeeNumber;
                if (step == AppConstants.STEP_ONE_FOOD)
                    rating.serviceType = AppConstants.FOOD_SERVICE;
                else
                    rating.serviceType = AppConstants.SERVICE;
                rating.comment = commentaries;
                rating.reqHdrId = dinnerOrder.dinnerHdrID;
                rating.ratingDtl = new List<RatingDtl>();
                // Only checked options are sent. For example, if three options load and two have
                // hasValue set, ratingDtl gets two entries carrying those two ratingOptionId
                // values.
                foreach (var option in ratingOptions)
                    if (option.hasValue)
                    {
                        var detail = new RatingDtl();
                        detail.rOptionId = option.ratingOptionId;
                        rating.ratingDtl.Add(detail);
                    }

                await server.PostRating(rating);
                // The step must change before GetOptions runs, because GetOptions picks food or
                // service options by step. The bar, label, list and comment are reset to start the
                // service rating clean.
                if (step == AppConstants.STEP_ONE_FOOD)
                {
                    step = AppConstants.STEP_TWO_SERVICE;
                    BtnFeedBack.Text = AppConstants.BTN_FEEDBACK_LEGEND;
                    LblCalif.Text = AppConstants.CALIF_SERVICE_POS;
                    RattingCustomBar.SelectedStarValue = 5;
                    CvOptions.IsVisible = false;
                    commentaries = "";
                    // Empties the list on screen while the service options load; if that load
                    // fails, the list stays empty.
                    ratingOptions.Clear();

                    await GetOptions();

                    TurnOnOff(false);
                }
                else
                {
                    // The busy state is cleared before the page is popped, so no spinner or
                    // disabled state is left if the pop throws.
                    TurnOnOff(false);
                    await Navigation.PopModalAsync();
                }
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Requests the options for the food service or the service, based on step, and binds them
        /// to CvOptions.
        /// </summary>
        private async Task GetOptions()
        {
            try
            {
                var server = new RatingService();
                if (step == AppConstants.STEP_ONE_FOOD)
                {
                    var options = await server.GetServiceOptions(AppConstants.FOOD_SERVICE);
                    ratingOptions = new ObservableCollection<RatingOptions>(options);
                }
                else
                {
                    var options = await server.GetServiceOptions(AppConstants.SERVICE);
                    ratingOptions = new ObservableCollection<RatingOptions>(options);
                }

                CvOptions.ItemsSource = ratingOptions;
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
        /// Passing true shows and spins the loader and sets IsNotBusy to false, so anything bound
        /// to IsNotBusy sees the page as busy; passing false reverses all three.
        /// </summary>
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
            IsNotBusy = !onOff;
        }
    }
}
