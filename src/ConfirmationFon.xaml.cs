/*
 * Shows a confirmation message built from one string: the text always goes to lblFolio, and a
 * non-numeric string containing either status constant gets the cancellation image with stk
 * hidden, otherwise the verification image.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmationFon : ContentPage
    {
        public ConfirmationFon (string parameter)
        {
            InitializeComponent ();
            int number;
            // Parsing comes first, so a numeric string such as "1024" takes the verification
            // branch without reaching the Contains checks.
            if (Int32.TryParse(parameter, out number))
            {
                lblFolio.Text = parameter;
                imgDisplay.Source = "verification.png";
            }
            else if (parameter.Contains(AppConstants.RESERVADA))
            {
                lblFolio.Text = parameter;
                imgDisplay.Source = "cancellation.png";
                stk.IsVisible = false;
            }
            else if (parameter.Contains(AppConstants.NO_PROCEDE))
            {
                lblFolio.Text = parameter;
                imgDisplay.Source = "cancellation.png";
                stk.IsVisible = false;
            }
            else
            {
                lblFolio.Text = parameter;
                imgDisplay.Source = "verification.png";
            }
        }

        async void BtnDismiss_Clicked(object sender, EventArgs e)
        {
            // Pops the modal stack, so this page is expected to have been pushed modally.
            await Navigation.PopModalAsync();
        }
    }
}
