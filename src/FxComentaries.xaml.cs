/*
 * Collects a comment for a dish whose image comes from the given URL; saving copies the editor
 * text into the rating page's commentaries field, then pops this page off the modal stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FxComentaries : ContentPage
    {
        private readonly FxEatsRate ratePage;

        public FxComentaries(FxEatsRate ratePage, string imageUrl)
        {
            InitializeComponent();
            this.ratePage = ratePage;
            ImgDish.Source = imageUrl;
        }

        /// <summary>
        /// Hands the text to the rating page, which sends it when the rating is saved.
        /// </summary>
        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A null editor text is stored as an empty string.
                ratePage.commentaries = EdComentaries.Text ?? "";
                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }
    }
}
