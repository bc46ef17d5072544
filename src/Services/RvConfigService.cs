/*
 * Fetches the route-vehicle configurations for a date and shift from the REST API. GetRoutesOfDay
 * uses the same envelope handling as the other services: it sends the bearer token from
 * User.securityToken and checks RESULT against AppConstants.OK. It converts each DATA element to
 * RouteVehicleConfig, throws ERR_DATA_LAYER for any other RESULT, and throws ERR_WEB for
 * WebException or socket-level failures.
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
using Xamarin.Essentials;

namespace WellaTor.Services
{
    class RvConfigService
    {
        public async Task<List<RouteVehicleConfig>> GetRoutesOfDay(string date, string shift)
        {
            using HttpClient client = new HttpClient();
            JObject jObject = null;
            List<RouteVehicleConfig> lstRouteVehicleConfig = new List<RouteVehicleConfig>();
            // date and shift are inserted as given, so date must already be in the format the API
            // reads. A null value leaves that parameter empty.
            string url = "https://api.example:8443/api/RvConfig/GetRoutesOfDay?date={date}&shift={shift}".Replace("{date}", date).Replace("{shift}", shift);

            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                var response = await client.GetStringAsync(url);

                jObject = JObject.Parse(response);
                if (jObject.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                    foreach (var jp in jObject[AppConstants.DATA].Children().ToList())
                        lstRouteVehicleConfig.Add(jp.ToObject<RouteVehicleConfig>());
                else
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
            }
            catch (Exception wex) when (wex is WebException || wex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // The list is empty when DATA is an empty array.
            return lstRouteVehicleConfig;
        }
    } 
}
