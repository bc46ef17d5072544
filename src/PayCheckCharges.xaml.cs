/*
 * Loads payroll deductions each time the page appears, groups them by week and binds the groups to
 * the list. Each group's header is built from its first deduction's date range. Selecting an entry
 * with one particular deduction name opens a detail page for it. Failures in either step show an
 * alert: HTTP errors get a fixed message, and any other error shows its own text.
 */
using WellaTor.Models;
using WellaTor.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayCheckCharges : ContentPage
    {
        List<PayRollDeductionGroup> payRollDeductionGroup = new List<PayRollDeductionGroup>();

        public PayCheckCharges()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            try
            {
                PayRollService service = new PayRollService();
                // GroupBy keeps weeks in the order they first appear in the service result, and
                // keeps each week's deductions in their original order.
                var query = (await service.GetPayRollDeductions()).GroupBy(x => x.week);
                // The list is rebuilt on every appearance, so coming back to the page replaces the
                // groups rather than adding to them.
                payRollDeductionGroup = new List<PayRollDeductionGroup>();

                foreach (var week in query)
                {
                    PayRollDeductionGroup deductionGrp;
                    List<PayRollDeduction> payRollDeductions = new List<PayRollDeduction>();

                    foreach (var deduction in week)
                    {
                        payRollDeductions.Add(deduction);
                    }

                    if (payRollDeductions.Count > 0)
                    {
                        // Only the first deduction's fromDate and toDate label the group; the
                        // dates of later deductions in the same week are not read.
                        deductionGrp = new PayRollDeductionGroup(string.Format("Del {0} al {1}", payRollDeductions[0].fromDate, payRollDeductions[0].toDate));
                        deductionGrp.AddRange(payRollDeductions);

                        payRollDeductionGroup.Add(deductionGrp);
                    }
                }

                LstCharges.ItemsSource = payRollDeductionGroup;
            }
            catch (HttpRequestException)
            {
                // This is caught before the general handler, so network failures show the app's
                // fixed message instead of the exception text.
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        private async void LstCharges_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                PayRollDeduction payRollDeduction = LstCharges.SelectedItem as PayRollDeduction;

                // Selecting any other deduction leaves the page as it is.
                if (payRollDeduction.deductionName == "DALBERO EATS")
                {
                    await Navigation.PushAsync(new PayCheckFood(payRollDeduction));
                }
            }
            catch (HttpRequestException)
            {
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }
    }
}
