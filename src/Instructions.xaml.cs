/*
 * Shows instruction cards and a skip button that opens RegisterUser; on appearing, it removes a
 * TermsCond page sitting at the bottom of the navigation stack, and any exception becomes an
 * alert.
 */
using System;
using PanCardView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Instructions : ContentPage
    {
        public Instructions()
        {
            InitializeComponent();            
        }

        protected override async void OnAppearing()
        {
            try
            {
                // Only the root entry is checked, so a TermsCond page elsewhere in the stack
                // stays.
                if (Navigation.NavigationStack[0].GetType() == typeof(TermsCond))
                {
                    Navigation.RemovePage(Navigation.NavigationStack[0]);
                }
            }
            catch(Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        async void BtnSaltar_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new RegisterUser());
            }
            catch(Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }   
        }

        private void CvIns_ItemAppearing(CardsView view, PanCardView.EventArgs.ItemAppearingEventArgs args)
        {
            // Index 2 is the third card; nothing resets the text when swiping back to earlier
            // cards.
            if(args.Index == 2)
            {
                BtnSaltar.Text = "Entendido";
            }
        }
    }
}
