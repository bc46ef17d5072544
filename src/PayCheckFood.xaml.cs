/*
 * Each time this page appears, it fetches the food deductions for one payroll deduction through
 * PayRollService, binds them to LstCharges, and shows an alert if the call fails.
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
    public partial class PayCheckFood : ContentPage
    {
        PayRollDeduction payRollFoodDeduction { get; set; }

        public PayCheckFood()
        {
            InitializeComponent();

        }

        /// <summary>
        /// OnAppearing reads payRollDeductionId from this deduction, so the page needs it passed in
        /// here.
        /// </summary>
        public PayCheckFood(PayRollDeduction payRollFoodDeduction)
        {
            InitializeComponent();
            this.payRollFoodDeduction = payRollFoodDeduction;
        }

        protected override async void OnAppearing()
        {
            try
            {
                var service = new PayRollService();

                LstCharges.ItemsSource = await service.GetPayRollFoodDeductions(payRollFoodDeduction.payRollDeductionId);
            }
            catch (HttpRequestException)
            {
                // HTTP failures show the shared AppConstants message, while other errors show
                // their own text.
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }
    }

}
