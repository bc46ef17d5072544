/*
 * Lists the notifications returned by NotificationVwService, fetching them anew each time the page
 * appears. Selecting one posts it as read and updates its local flags, and only then opens its
 * detail page modally. TurnOnOff is the single busy switch: it runs or stops the spinner and sets
 * isNotBusy, which the page can bind to because it is its own BindingContext. Both handlers switch
 * the busy state off before reporting a failure. They show a fixed text for HttpRequestException
 * and the exception's own message for anything else.
 */
using WellaTor.Models;
using WellaTor.Services;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsMain : ContentPage
    {
        public static readonly BindableProperty isNotBusyProperty = BindableProperty.Create(nameof(isNotBusy), typeof(bool), typeof(NotificationsMain), null, BindingMode.OneWay);
        public bool isNotBusy
        {
            get { return (bool)GetValue(isNotBusyProperty); }
            set { SetValue(isNotBusyProperty, value); }
        }

        public NotificationsMain()
        {
            InitializeComponent();
            BindingContext = this;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                TurnOnOff(true);
                // Replaces the whole ItemsSource on every appearance. If the call throws, the
                // previous list stays in place and the catch switches the spinner off.
                lstNotifications.ItemsSource = await new NotificationVwService().GetUserNotifications();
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

        private async void LstNotifications_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!(e.SelectedItem is NotificationVw notification))
                return;
            // Clearing the selection fires ItemSelected again with null, which the type check
            // above turns away. It also lets the same row be picked a second time.
            lstNotifications.SelectedItem = null;
            try
            {
                TurnOnOff(true);
                await new NotificationVwService().PostNotificationRead(notification);
                // These two fields change only after the post has returned. If it throws, the row
                // keeps its earlier look and no detail page opens.
                notification.showBall = false;
                notification.colorNot = "#FFFFFF";
                TurnOnOff(false);
                await Navigation.PushModalAsync(new NotificationDet(notification));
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

        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
            isNotBusy = !onOff;
        }
    }
}
