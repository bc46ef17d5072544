/*
 * Shows the current employee's answered complaints in a list, loading them from
 * ServiceComplaintService each time the page appears and filtering them by the search bar text.
 * Selecting an item fetches that complaint's answer details and either pushes CommentDetail with
 * them or alerts that there are none. TurnOnOff wraps each service call, toggling the activity
 * indicator and the bindable isNotBusy flag. Because BindingContext is the page itself, the page's
 * bindings can read isNotBusy.
 */
using WellaTor.Models;
using WellaTor.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistComments : ContentPage
    {
        /// <summary>
        /// Holds the full result of the last load, so the search filter always starts from every
        /// loaded item rather than from an already filtered list.
        /// </summary>
        public ObservableCollection<AnswerComplaint> oAnswerComplaint { get; set; }
        public static readonly BindableProperty isNotBusyProperty = BindableProperty.Create("isNotBusy", typeof(bool), typeof(HistComments), null, BindingMode.OneWay);
        public bool isNotBusy
        {
            get { return (bool)GetValue(isNotBusyProperty); }
            set { SetValue(isNotBusyProperty, value); }
        }

        public HistComments()
        {
            InitializeComponent();
            BindingContext = this;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            await GetAnswerComplaints();
        }

        private async void SbComments_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (oAnswerComplaint != null && oAnswerComplaint.Count > 0)
                {
                    // Uppercases the search text and matches it case-sensitively inside
                    // reasonDescription. An empty search text is contained in every description,
                    // so clearing the box restores the full list.
                    lstComplaints.ItemsSource = oAnswerComplaint.Where(o => o.reasonDescription.Contains(sbComments.Text.ToUpper()));
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        public async Task GetAnswerComplaints()
        {
            var serviceComplaint = new ServiceComplaintService();

            try
            {
                TurnOnOff(true);

                // Queries by the employee number held in User.
                List<AnswerComplaint> lstAns = await serviceComplaint.GetAnswerComplaint(User.employeeNumber);

                // A new collection replaces the old one, so each reappearance shows all items even
                // if the search bar still holds text.
                oAnswerComplaint = new ObservableCollection<AnswerComplaint>(lstAns);

                if(oAnswerComplaint.Count == 0)
                {
                    await DisplayAlert("Aviso", "No tienes comentarios activos", "OK");
                }

                lstComplaints.ItemsSource = oAnswerComplaint;
                // The indicator stays on while the empty-list alert is open, since that alert is
                // awaited first.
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

        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
            this.isNotBusy = !onOff;
        }

        private async void LstComplaints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var serviceComplaint = new ServiceComplaintService();
                var lstAnswerComplaint = new List<AnswerComplaint>();

                var selectedComplaint = lstComplaints.SelectedItem as AnswerComplaint;

                // Returns early when the selection becomes null, which raises this event too.
                if (lstComplaints.SelectedItem == null)
                {
                    return;
                }

                TurnOnOff(true);

                // complaintId is text, so a non-numeric value throws FormatException, and the
                // general catch shows its message.
                lstAnswerComplaint = await serviceComplaint.GetAnswerDetails(Int32.Parse(selectedComplaint.complaintId));

                if(lstAnswerComplaint.Count > 0)
                {
                    await Navigation.PushAsync(new CommentDetail(lstAnswerComplaint));
                    // Busy state clears only once the detail page has been pushed.
                    TurnOnOff(false);
                }
                else
                {
                    TurnOnOff(false);
                    await DisplayAlert("Aviso", "No hay respuesta para el comentario seleccionado", "OK");
                }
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
    }
}
