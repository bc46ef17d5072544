/*
 * A page where the user picks a reason from a picker and submits a complaint about either a Dinner
 * record or a route/vehicle assignment (RouteVehicleConfig). Each of the two main constructors
 * sets suggestionType, stores its record, fills the header and title labels, and starts
 * GetSuggestion to load the reasons for that type. BtnSend_Clicked sends the dinner complaint when
 * dinner is non-null and the transport complaint otherwise, shows the returned folio, then
 * navigates back two pages. TurnOnOff is shared by every step to toggle the spinner and the
 * bindable IsNotBusy flag.
 */
using WellaTor.Models;
using WellaTor.Services;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class CatalogComment : ContentPage
    {
        /// <summary>
        /// Backs IsNotBusy as a bindable property, so XAML bound to it (BindingContext is this
        /// page) updates whenever TurnOnOff changes the value.
        /// </summary>
        public static readonly BindableProperty IsNotBusyProperty = BindableProperty.Create("IsNotBusy", typeof(bool), typeof(CatalogComment),null,BindingMode.OneWay);
        public string suggestionType { get; set; }
        public RouteVehicleConfig rvConfig { get; set; }
        public Dinner dinner { get; set; }
        public string date { get; set; }
        /// <summary>
        /// Holds the reasons loaded for suggestionType and serves as the picker's ItemsSource.
        /// </summary>
        ObservableCollection<Reasons> oReason;
        public bool IsNotBusy
        {
            get
            {
                return (bool)GetValue(IsNotBusyProperty);
            }
            set
            {
                SetValue(IsNotBusyProperty, value);
            }
        }
        /// <summary>
        /// FormatTitleDinner reads this.dinner, so the assignment must come before the call.
        /// GetSuggestion is async void, so the constructor returns before the reasons arrive.
        /// </summary>
        public CatalogComment(Dinner dinner, string date)
        {
            InitializeComponent();
            IsNotBusy = true;
            BindingContext = this;
            suggestionType = AppConstants.COMPLAINT_COMEDOR;
            this.date = date;
            this.dinner = dinner;
            lblHeader.Text = "SUGERENCIAS/" + suggestionType;
            FormatTitleDinner();
            GetSuggestion();
        }
        /// <summary>
        /// This constructor leaves dinner null, and that null is what makes BtnSend_Clicked take
        /// the transport path.
        /// </summary>
        public CatalogComment(RouteVehicleConfig rvConfig, string date)
        {
            InitializeComponent();
            IsNotBusy = true;
            BindingContext = this;
            suggestionType = AppConstants.COMPLAINT_TRANSPORTE;
            this.rvConfig = rvConfig;
            this.date = date;
            lblHeader.Text = "SUGERENCIAS/" + suggestionType;

            FormatTitleTransporte();
            GetSuggestion();
        }

        /// <summary>
        /// Builds only the XAML. It sets no suggestionType, record or title, loads no reasons, and
        /// ignores both parameters.
        /// </summary>
        public CatalogComment(int plantid, int comedor)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Nothing awaits this method, so it catches its own errors. An HttpRequestException shows
        /// the fixed API-error text, and any other exception shows its own message. Every path
        /// calls TurnOnOff(false) to hide the spinner again.
        /// </summary>
        private async void GetSuggestion()
        {
            ReasonsService rService = new ReasonsService();
            try
            {
                TurnOnOff(true);

                var lRes = await rService.GetReasons(suggestionType);
                    oReason = new ObservableCollection<Reasons>(lRes);
                PckSuggestion.ItemsSource = oReason;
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

        /// <summary>
        /// Does nothing with no picker selection except warn. With a selection it posts the
        /// complaint and then leaves the page. Any exception thrown while building or posting, such
        /// as a parse error, ends in one of the two catch blocks below.
        /// </summary>
        private async void BtnSend_Clicked(object sender, EventArgs e)
        {
            try { 
                Reasons reason = null;
                TurnOnOff(true);
                if (PckSuggestion.SelectedItem != null)
                {

                    reason = PckSuggestion.SelectedItem as Reasons;

                    if (dinner != null)
                    {
                        await ServiceComplaintDinner(reason);
                    }
                    else {
                        await ServiceComplaintTransport(reason);
                    }

                    // The loop body runs exactly once and removes the page just below this one.
                    // PopAsync then removes this page. For example, a stack of [A, B, this]
                    // becomes [A, this] and then [A].
                    for (int i=0; i<1; i++)
                    {
                        Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    }
                    await Navigation.PopAsync();
                    
                }
                else
                {
                    TurnOnOff(false);
                    await DisplayAlert("Aviso", "Selecciona una razón para tu sugerencia", "OK");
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

        /// <summary>
        /// Passing true shows and starts the spinner and sets IsNotBusy to false. Passing false
        /// does the reverse.
        /// </summary>
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
            IsNotBusy = !onOff;
        }
        /// <summary>
        /// Each later span begins with a newline, so route, vehicle number and driver appear on
        /// separate lines. Needs rvConfig to be set.
        /// </summary>
        public void FormatTitleTransporte()
        {
            FormattedString formatted = new FormattedString();
            formatted.Spans.Add(new Span { Text = string.Format("Ruta: {0}", rvConfig.routeLabel) });
            formatted.Spans.Add(new Span { Text = string.Format("\nNúmero de vehiculo: {0}", rvConfig.truckNum) });
            formatted.Spans.Add(new Span { Text = string.Format("\nChofer: {0}",  rvConfig.driverName) });
            lblTitle.FormattedText = formatted;
        }

        public void FormatTitleDinner()
        {
            FormattedString formatted = new FormattedString();
            formatted.Spans.Add(new Span { Text = string.Format("Comedor: {0}", dinner.dinnerDescription) });
            formatted.Spans.Add(new Span { Text = string.Format("\nTipo de comida: {0}", dinner.dishType) });
            lblTitle.FormattedText = formatted;
        }


        public async System.Threading.Tasks.Task ServiceComplaintTransport(Reasons reason)
        {

            ServiceComplaintService oComplaintService = new ServiceComplaintService();
            ServiceComplaint complaint = new ServiceComplaint();
            string folio = "";
            string textMessage = "";

            // Int64.Parse throws if vehicleId or routeId is not numeric, and BtnSend_Clicked shows
            // that exception's message.
            complaint.vehicleId = Int64.Parse(rvConfig.vehicleId);
            complaint.postedDate = date;
            complaint.reasonId = reason.reasonId;
            complaint.routeId = Int64.Parse(rvConfig.routeId);
            complaint.comments = eComment.Text;
            complaint.createdBy = User.employeeNumber;

            // The service returns the folio shown in the confirmation. That alert is awaited, so
            // navigation in BtnSend_Clicked waits until the user dismisses it.
            folio = await oComplaintService.PostComplaint(complaint);
           
             textMessage = String.Format("La queja ha sido enviada con el folio {0} se le mantendra al tanto por este medio.", folio);

            await DisplayAlert("Confirmación", textMessage, "OK");
        }


        public async System.Threading.Tasks.Task ServiceComplaintDinner(Reasons reason)
        {

            ServiceComplaintService oComplaintService = new ServiceComplaintService();
            ServiceComplaint complaint = new ServiceComplaint();
            string folio = "";
            string textMessage = "";

            // A dinner complaint fills dinnerId, plantId and typeDinner instead of the vehicle and
            // route fields used by the transport complaint.
            complaint.dinnerId = dinner.dinnerId;
            complaint.postedDate = date;
            complaint.reasonId = reason.reasonId;
            complaint.plantId = dinner.plantId;
            complaint.typeDinner = dinner.dishType;
            complaint.comments = eComment.Text;
            complaint.createdBy = User.employeeNumber;

            folio = await oComplaintService.PostComplaint(complaint);

            textMessage = String.Format("La queja ha sido enviada con el folio {0} se le mantendra al tanto por este medio.", folio);
            await DisplayAlert("Confirmación", textMessage, "OK");
        }
    }
}
