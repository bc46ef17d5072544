/*
 * Loads news items and classifications from their services each time the page appears, then shows
 * them in two collection views and filters the news list by the chosen classification. An id can
 * arrive through the int constructor or the "data" query property. When that id is nonzero, the
 * page scrolls the loaded news list to the item with that id. TurnOnOff drives the loading
 * indicator and the bindable IsNotBusy flag around the fetch, and choosing a news item pushes an
 * article page for it.
 */
using WellaTor.Models;
using WellaTor.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [QueryProperty(nameof(Data), "data")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsHdr : ContentPage
    {
        /// <summary>
        /// Backs IsNotBusy so XAML bindings refresh when TurnOnOff flips it; the page is its own
        /// BindingContext.
        /// </summary>
        public static readonly BindableProperty IsNotBusyProperty = BindableProperty.Create(nameof(IsNotBusy), typeof(bool), typeof(NewsHdr), null, BindingMode.OneWay);
        /// <summary>
        /// Zero means no item to scroll to; any other value is looked up by newsId after loading.
        /// </summary>
        public int scrollToId = 0;
        public bool hasLoaded { get; set; }

        public string Data
        {
            set
            {
                // The value is URL-unescaped and then parsed, so "42" sets scrollToId to 42; a
                // non-numeric value makes Int32.Parse throw FormatException.
                this.scrollToId =  Int32.Parse(Uri.UnescapeDataString(value));
            }
        }

        public bool IsNotBusy
        {
            get { return (bool)GetValue(IsNotBusyProperty); }
            set { SetValue(IsNotBusyProperty, value); }
        }

        private ObservableCollection<News> newsCollection = new ObservableCollection<News>();
        private ObservableCollection<Clasification> clasificationCollection = new ObservableCollection<Clasification>();

        public NewsHdr()
        {
            // The binding context is set before InitializeComponent, so bindings declared in XAML
            // resolve against this page.
            BindingContext = this;
            InitializeComponent();
        }

        public NewsHdr(int id)
        {
            BindingContext = this;
            InitializeComponent();
            this.scrollToId = id;
        }

        protected async override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                NewsService newsService = new NewsService();
                ClasificationService clasificationService = new ClasificationService();

                this.hasLoaded = true;
                TurnOnOff(true);
                // News is fetched before classifications; a failure in either skips the rest of
                // the block, and the catch clauses hide the spinner and show an alert.
                // HttpRequestException gets a fixed message, while any other exception shows its
                // own message.
                var newsCol = await newsService.GetNews();
                // Both collections are rebuilt on every appearance, so returning to the page
                // fetches the data again.
                newsCollection = new ObservableCollection<News>(newsCol);

                var clasiCol = await clasificationService.GetClasification();
                clasificationCollection = new ObservableCollection<Clasification>(clasiCol);

                this.CvClasification.ItemsSource = this.clasificationCollection;
                this.CvNews.ItemsSource = this.newsCollection;

                if (this.scrollToId != 0)
                {
                    // For example, a scrollToId of 42 picks the first loaded item whose newsId is
                    // 42.
                    News selectNews =
                    (from n in this.newsCollection
                     where n.newsId == this.scrollToId
                    select n).FirstOrDefault();

                    this.CvNews.ScrollTo(selectNews, ScrollToPosition.Center, false);
                }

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
        /// Passing true shows and runs the activity indicator and sets IsNotBusy to false; passing
        /// false reverses both.
        /// </summary>
        public void TurnOnOff(bool onOff)
        {
            this.aiLoading.IsRunning = onOff;
            this.aiLoading.IsVisible = onOff;
            this.IsNotBusy = !onOff;
        }

        private async void Cv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Clasification selectedClasification =
                           e.CurrentSelection.FirstOrDefault() as Clasification;

                if (selectedClasification != null && selectedClasification.clasificationDesc != AppConstants.TODOS)
                {
                    this.CvNews.ItemsSource =
                    from n in this.newsCollection
                    where n.clasificationId == selectedClasification.clasificationId
                    select n;
                }
                else
                {
                    this.CvNews.ItemsSource = this.newsCollection; 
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

        private async void CvNews_SelectionChanged(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // The item is read from the view's SelectedItem rather than from the event
                // arguments.
                var news = this.CvNews.SelectedItem as News;
                await Navigation.PushAsync(new NewsArticle(news));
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
    }
}
