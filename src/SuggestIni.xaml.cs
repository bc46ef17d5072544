/*
 * Page with three buttons, each opening its own page. Each handler shows the activity indicator,
 * awaits a push of a new page onto the navigation stack, and then hides the indicator.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SuggestIni : ContentPage
	{
		public SuggestIni ()  
		{
			InitializeComponent ();
		}

        /// <summary>
        /// Sets both the running and the visible flag to the same value.
        /// </summary>
        public void TurnOnOff(bool onOff) {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
        }

        async void BtnSugTransp_Clicked(System.Object sender, System.EventArgs e)
        {
            TurnOnOff(true);
            // The indicator stays on only until the push completes, not until the pushed page is
            // closed.
            await Navigation.PushAsync(new TranspIni());
            TurnOnOff(false);
        }

        async void BtnSugDinner_Clicked(System.Object sender, System.EventArgs e)
        {
            TurnOnOff(true);
            await Navigation.PushAsync(new DinnerIni());
            TurnOnOff(false);
        }

        async void BtnMiComment_Clicked(System.Object sender, System.EventArgs e)
        {
            TurnOnOff(true);
            await Navigation.PushAsync(new HistComments());
            TurnOnOff(false);
        }
    }
}
