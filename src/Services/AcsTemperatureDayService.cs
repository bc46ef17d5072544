/*
 * Fetches the employee's maximum and minimum temperature records from the API and returns them as
 * AcsTemperatureDay objects. It uses the same request, RESULT check and error translation as the
 * other services here.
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
    public class AcsTemperatureDayService
    {
        public async Task<List<AcsTemperatureDay>> GetAcsMaxMinTemperature(string employeeNumber)
        {
            using HttpClient httpClient = new HttpClient();
            JObject jresult = null;
            List<AcsTemperatureDay> listAcsTemperatureDay = new List<AcsTemperatureDay>();

            String request = "https://ws.example:8443/api/AcsTemperatureDay/GetAcsMaxMinTemperature?employeeNum={employeeNum}"
            .Replace("{employeeNum}", User.employeeNumber);

            try
            {
                // The token must already be set on User; a non-success status makes GetStringAsync
                // throw before any parsing.
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                jresult = JObject.Parse(await httpClient.GetStringAsync(request));

                if (jresult.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    // Each element of the DATA array becomes one AcsTemperatureDay, and unlike the
                    // questionnaire lists, no Assign step follows.
                    foreach (var item in jresult[AppConstants.DATA].Children().ToList())
                        listAcsTemperatureDay.Add(item.ToObject<AcsTemperatureDay>());
                }
                else
                    throw new Exception(AppConstants.ERR_DATA_LAYER);


            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                // Only connection-level failures map to ERR_WEB; a non-OK RESULT reaches the
                // caller as ERR_DATA_LAYER through the rethrow below.
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {

                throw ex;
            }


            return listAcsTemperatureDay;
        }
    }
}
