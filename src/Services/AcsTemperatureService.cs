/*
 * Retrieves the signed-in employee's temperature records as AcsTemperature objects, with
 * User.employeeNumber in the query and User.securityToken sent as a Bearer token.
 */
using WellaTor.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace WellaTor.Services
{
    public class AcsTemperatureService
    {
        /// <summary>
        /// The list starts empty and is filled only when RESULT equals OK, so callers get every
        /// element of DATA or an exception, never a partial list.
        /// </summary>
        public async Task<List<AcsTemperature>> GetAcsTemperature()
        {
            using HttpClient httpClient = new HttpClient();
            JObject jresult = null;
            List<AcsTemperature> listAcsTemperature = new List<AcsTemperature>();

            String request = "https://ws.example:8443/api/AcsTemperature/GetAcsTemperature?employeeNum={employeeNum}"
            .Replace("{employeeNum}", User.employeeNumber);

            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                jresult = JObject.Parse(await httpClient.GetStringAsync(request));

                // A missing RESULT field makes GetValue return null and the comparison throw,
                // which the general catch rethrows.
                if (jresult.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    // DATA must be an array whose elements each map onto AcsTemperature.
                    foreach (var item in jresult[AppConstants.DATA].Children().ToList())
                        listAcsTemperature.Add(item.ToObject<AcsTemperature>());
                }
                else
                    throw new Exception(AppConstants.ERR_DATA_LAYER);


            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {

                throw ex;
            }


            return listAcsTemperature;
        }
    }
}
