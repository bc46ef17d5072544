/*
 * Shows one notification's title and description, and the button closes it by popping the modal
 * stack, so the page must be opened modally.
 */
using WellaTor.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationDet : ContentPage
    {
        public NotificationDet(NotificationVw notification)
        {
            InitializeComponent();

            // XAML bindings resolve against the page itself, so the notification's text is copied
            // into the labels directly below.
            BindingContext = this;

            LblDesc.Text = notification.notificationDesc;
            LblTitle.Text = notification.titleNotification;
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
