/*
 * Fetches the signed-in employee's payroll deductions and food discount deductions from a remote
 * API and turns them into model lists. Both methods put Models.User.employeeNumber into a GET URL,
 * send Models.User.securityToken as a bearer token, and accept the reply only when its RESULT
 * field equals OK. On success each child of DATA becomes one model object. Any other RESULT raises
 * ERR_DATA_LAYER, and connection failures raise ERR_WEB.
 */
using WellaTor.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace WellaTor.Services
{
    class PayRollService
    {
        public async Task<List<PayRollDeduction>> GetPayRollDeductions()
        {
            using HttpClient client = new HttpClient();
            JObject jsonData = null;
            List<PayRollDeduction> deductions = new List<PayRollDeduction>();
            // The placeholder is replaced with the employee number as it stands, so for employee
            // 1234 the query reads employee=1234.
            string url = "https://mobile-api.example:8443/api/PayRoll/GetPayRollDeductions?employee={employee}"
                .Replace("{employee}", Models.User.employeeNumber);

            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Models.User.securityToken);
                // GetStringAsync throws HttpRequestException on a non-success status; that reaches
                // the ERR_WEB branch only when its base exception is a SocketException.
                string response = await client.GetStringAsync(url);
                jsonData = JObject.Parse(response);
                if (jsonData.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    // Json.NET maps each element of DATA to one deduction, and an empty array
                    // yields an empty list.
                    foreach (var child in jsonData[AppConstants.DATA].Children().ToList())
                    {
                        deductions.Add(child.ToObject<PayRollDeduction>());
                    }
                    // Puts the latest fromDate first; DateTime.Parse follows the current culture,
                    // and a null or unparseable fromDate throws, which the general handler
                    // rethrows.
                    deductions = deductions.OrderByDescending(x => DateTime.Parse(x.fromDate)).ToList();
                }
                else
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
            }
            catch (Exception ex) when (ex is System.Net.WebException || ex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return deductions;
        }

        public async Task<List<PayRollFoodDeduction>> GetPayRollFoodDeductions(int week)
        {
            using HttpClient client = new HttpClient();
            JObject jsonData = null;
            List<PayRollFoodDeduction> deductions = new List<PayRollFoodDeduction>();
            // The week is written as decimal text, so week 5 gives hdrid=5.
            string url = "https://mobile-api.example:8443/api/PayRoll/GetDiscountFood?employee={employee}&hdrid={hdrid}"
                .Replace("{employee}", Models.User.employeeNumber)
                .Replace("{hdrid}", week.ToString());

            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Models.User.securityToken);
                string response = await client.GetStringAsync(url);
                jsonData = JObject.Parse(response);
                if (jsonData.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    // Unlike GetPayRollDeductions, these items keep the order the server sent.
                    foreach (var child in jsonData[AppConstants.DATA].Children().ToList())
                    {
                        deductions.Add(child.ToObject<PayRollFoodDeduction>());
                    }
                }
                else
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
            }
            catch (Exception ex) when (ex is System.Net.WebException || ex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return deductions;
        }
    }
}
