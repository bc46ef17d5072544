/*
 * GetDays reads the list of AppointmentDay entries, and PostRequestService sends a RequestService
 * as JSON and returns the DATA text of the reply. Both attach User.securityToken as a Bearer token
 * on a fresh HttpClient and require the reply's RESULT field to equal AppConstants.OK. Both turn
 * connection failures into AppConstants.ERR_WEB.
 */
using WellaTor.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WellaTor.Services
{
    class ApptDayService
    {
        /// <summary>
        /// Unlike the employee-specific services, this request carries no query parameters.
        /// </summary>
        public async Task<List<AppointmentDay>> GetDays()
        {
            using HttpClient httpClient = new HttpClient();
            JObject jresult = null;
            List<AppointmentDay> listAppt = new List<AppointmentDay>();
            String request = "https://ws.example:8443/api/AppointmentDay/Day";
            
            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                jresult = JObject.Parse(await httpClient.GetStringAsync(request));

                if (jresult.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    foreach(var item in jresult[AppConstants.DATA].Children().ToList())
                        listAppt.Add(item.ToObject<AppointmentDay>());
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

            

            return listAppt;
        }


        public async Task<string> PostRequestService(RequestService requestService)
        {
            using HttpClient httpClient = new HttpClient();
            JObject jresult = null;
            // Newtonsoft serializes the request with its default settings, and the body is sent as
            // UTF-8 application/json; the using declaration disposes the content when the method
            // exits.
            string requestJson = JsonConvert.SerializeObject(requestService);
            using HttpContent httpContentJson = new StringContent(requestJson, Encoding.UTF8, "application/json");
            HttpResponseMessage response;

            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                response = await httpClient.PostAsync("https://ws.example:8443/api/RequestService/RequestService", httpContentJson);
                // The body is parsed before the status is checked, so a non-JSON body from a
                // failing call throws a parse exception, rethrown as is, instead of the
                // HttpRequestException below.
                jresult = JObject.Parse(await response.Content.ReadAsStringAsync());

                // Only status 200 counts as success. Any other code, including other 2xx codes,
                // throws an HttpRequestException with no inner socket exception, which is rethrown
                // unchanged rather than mapped to ERR_WEB.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // On success the DATA token is returned in its string form, whatever JSON type
                    // it holds.
                    if (jresult[AppConstants.RESULT].ToString() == AppConstants.OK)
                        return jresult[AppConstants.DATA].ToString();
                    else
                        throw new Exception(AppConstants.ERR_DATA_LAYER);
                }
                else
                    throw new HttpRequestException("No se pudo conectar");


            } catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {

                throw ex;
            }
            
        }
    }
}
