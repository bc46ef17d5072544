/*
 * Reads one employee's record from the employee API and builds the address of that employee's
 * photo. GetEmployeeInformation makes a request, while GetEmployeePict only formats a URL from the
 * static User fields and sends nothing.
 */
using System;
using WellaTor.Models;
using System.Threading.Tasks;
using System.Net;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using Xamarin.Forms;
using System.Net.Http;

namespace WellaTor.Services
{
    class EmployeeService
    {
        public async Task<Employee> GetEmployeeInformation(string employeeNum)
        {
            // The employee number is appended unescaped, so it must already be URL-safe.
            string url = "https://employee-api.example:8443/api/Employee/GetEmployeeInformation?employeeNum=" + employeeNum;
            JObject objectGlobal = null;
            Employee employee = new Employee();
            using HttpClient client = new HttpClient();
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                objectGlobal = JObject.Parse(await client.GetStringAsync(url));

                if (objectGlobal.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    // Here data is a single object rather than an array and maps straight onto
                    // Employee, replacing the instance created above.
                    employee = objectGlobal[AppConstants.DATA].ToObject<Employee>();

                }
                else
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }

            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return employee;
        }

        public string GetEmployeePict()
        {
            string url = "https://employee-api.example:8443/api/ExtPictureEmp/GetPictureEmployee?height={height}&width={width}&employee={emp}&token={token}";

            // The size is fixed at 400 by 400, and the employee comes from User.employeeNumber
            // rather than a parameter. The token travels in the query string because the result is
            // a bare URL with no header attached.
            string urlFormat = url.Replace("{height}", "400").Replace("{emp}", User.employeeNumber).Replace("{width}", "400").Replace("{token}", User.securityToken);

            return urlFormat;
        }
    }
}
