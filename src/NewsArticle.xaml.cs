/*
 * Shows one news item on a Xamarin.Forms page: when the page appears it fills the banner and
 * labels from the News object and reports a view to the news service. The like and unlike buttons
 * each send an action through SetNewsInformation, then swap which of the two buttons is visible
 * and keep news.hasLikeIt in step. TurnOnOff drives the loading indicator and the IsNotBusy
 * property around these calls, and failures turn it off and show an alert.
 */
using System;
using System.Threading.Tasks;
using WellaTor.Models;
using WellaTor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
	public partial class NewsArticle : ContentPage
    {
        public News news { get; set; }

        public static readonly BindableProperty IsNotBusyProperty =
            BindableProperty.Create(nameof(IsNotBusy), typeof(bool), typeof(NewsArticle), null, BindingMode.OneWay, null, null);
        public bool IsNotBusy
        {
            get => (bool)GetValue(IsNotBusyProperty);
            set => SetValue(IsNotBusyProperty, value);
        }

        public NewsArticle(News news)
		{
			InitializeComponent ();
            this.news = news;
            // The page is its own binding context, so XAML bindings such as IsNotBusy resolve
            // against this instance.
            BindingContext = this;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                ImgBanner.Source = news.imagenSrc;
                lblTextNews.Text = news.texto;
                LblTitle.Text = news.title;
                LblshowTo.Text = news.showTo;

                // A value of 0 means not yet liked, so the like button shows; any other value
                // shows the unlike button instead.
                if (news.hasLikeIt == 0)
                {
                    BtnLikeIt.IsVisible = true;
                    BtnLikeUnlike.IsVisible = false;
                }
                else
                {
                    BtnLikeIt.IsVisible = false;
                    BtnLikeUnlike.IsVisible = true;
                }
                TurnOnOff(true);
                // OnAppearing runs each time the page comes into view, so returning to the page
                // sends another VIEW action.
                await SetNewsInformation(AppConstants.VIEW);
                TurnOnOff(false);
                
            }
            catch (System.Net.Http.HttpRequestException)
            {
                // HTTP failures get the API error text; any other exception falls to the generic
                // handler below.
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception)
            {
                TurnOnOff(false);
                await DisplayAlert("Aviso", "Se produjo un error al cargar los datos", "OK");
            }
        }

        /// <summary>
        /// Passing true shows and runs the spinner and sets IsNotBusy to false; false reverses all
        /// three.
        /// </summary>
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff; 
            IsNotBusy = !onOff;
        }

        /// <summary>
        /// Views, likes and unlikes all go through SetViewCounter, differing only in the action
        /// string sent with the news id and the employee number.
        /// </summary>
        public async Task SetNewsInformation(string action)
        {
            NewsAction newsAction = new NewsAction();
            NewsService service = new NewsService();

            newsAction.newsId = news.newsId;
            newsAction.action = action;
            newsAction.user = User.employeeNumber;

           await service.SetViewCounter(newsAction);
        }

        private async void BtnLikeIt_Clicked(object sender, EventArgs e)
        {
            try
            {
                TurnOnOff(true);
                await SetNewsInformation(AppConstants.THUMBS_UP);
                // The buttons and hasLikeIt change only after the call returns without throwing,
                // so after a failure they keep their old state.
                BtnLikeIt.IsVisible = false;
                BtnLikeUnlike.IsVisible = true;
                news.hasLikeIt = 1;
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
        /// Boton para dar un Unlike a la noticia
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnLikeUnlike_Clicked(object sender, EventArgs e)
        {
            try
            {
                TurnOnOff(true);
                await SetNewsInformation(AppConstants.THUMBS_DOWN);
                // As with liking, the local state flips only once the service call has succeeded.
                news.hasLikeIt = 0;
                BtnLikeIt.IsVisible = true;
                BtnLikeUnlike.IsVisible = false;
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
    }
}
