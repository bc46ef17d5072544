/*
 * Shows one employee's profile on a page. Each time the page appears, it fetches the record for
 * User.employeeNumber through EmployeeService, turns chosen fields into title/description rows
 * bound to a list, and loads the employee picture. A loading indicator is shown while this runs
 * and hidden on both success and failure, and errors appear in an alert.
 */
using WellaTor.Models;
using WellaTor.Services;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyInfo : ContentPage
    {
        /// <summary>
        /// Rebuilt from scratch on every OnAppearing, so returning to the page fetches again
        /// instead of reusing earlier rows.
        /// </summary>
        public List<RowMenu> rowMenu;

        public MyInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is async void, so nothing awaits it and this try/catch is the only place its
        /// failures are handled.
        /// </summary>
        protected override async void OnAppearing()
        {
            rowMenu = new List<RowMenu>();
            var emp = new Employee();

            EmployeeService empService = new EmployeeService();

            try
            {
                TurnOnOff(true);
                emp = await empService.GetEmployeeInformation(User.employeeNumber);

                rowMenu.Add(new RowMenu { title = "Empleado", description = emp.employeeNum});
                rowMenu.Add(new RowMenu { title = "Nombre", description = string.Format("{0} {1}", emp.employeeName, emp.lastName)});
                rowMenu.Add(new RowMenu { title = "Supervisor", description = emp.responsable});
                rowMenu.Add(new RowMenu { title = "Departamento", description = emp.areaName});
                rowMenu.Add(new RowMenu { title = "Gerente", description = emp.bussinessUnitMan });
                // Numeric fields go through string.Format to become text. For example, 12 points
                // becomes "12".
                rowMenu.Add(new RowMenu { title = "Puntos", description = string.Format("{0}", emp.points)});
                rowMenu.Add(new RowMenu { title = "Días de vacaciones proporcionales generados de tu siguiente aniversario", description = string.Format("{0}", emp.vacationNoDisponible)});
                rowMenu.Add(new RowMenu { title = "Días de vacaciones disponibles", description = string.Format("{0}",emp.vacationDays)});
                rowMenu.Add(new RowMenu { title = "Días de vacaciones planeadas", description = string.Format("{0}", emp.vacationPlanned)});
                rowMenu.Add(new RowMenu { title = "Area de trabajo", description = emp.workArea});

                // The list is bound only after every row is added, so it shows the complete set at
                // once.
                LstInformationEmp.ItemsSource = rowMenu;

                ImgEmployee.Source = empService.GetEmployeePict();
                TurnOnOff(false);

            }
            catch (HttpRequestException)
            {
                // Network failures get a fixed message, and any other exception shows its own
                // message.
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
        /// Sets both IsRunning and IsVisible together, so the indicator never spins while hidden or
        /// sits visible while stopped.
        /// </summary>
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
        }
    }
}
