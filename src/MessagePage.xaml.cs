/*
 * Shows a modal message with a title, body and optional highlight line; the text is stored at
 * construction and written to the labels each time the page appears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagePage : ContentPage
    {
        public string Ltitle { get; set; }

        public string Subtitle { get; set; }
        public MessagePage(string title, string subtitle)
        {
            InitializeComponent();
            this.Ltitle = title;
            this.Subtitle = subtitle;
        }

        public MessagePage(string title, string subtitle, string hightlight)
        {
            InitializeComponent();
            this.Ltitle = title;
            this.Subtitle = subtitle;
            // A null or empty highlight leaves the label in its XAML-defined state.
            if (!string.IsNullOrEmpty(hightlight))
            {
                lblHightlight.Text = hightlight;
                lblHightlight.IsVisible = true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set here, not in the constructor, so later changes to the properties show on
            // reappearing.
            lblTitle.Text = Ltitle;
            lblBody.Text = Subtitle;
        }
        async void BtnDismiss_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
