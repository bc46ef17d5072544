/*
 * Reads route data for a shift from the REST API and saves a route preference. The three GET
 * methods share one pattern: build the query URL, attach User.securityToken as a bearer token, and
 * parse the reply as a JSON envelope. When RESULT equals AppConstants.OK, each DATA element is
 * converted into the requested model. SaveRoutePref instead posts a TPrefrence as JSON and returns
 * DATA as text. In every method, a WebException or a failure rooted in a SocketException is
 * replaced by an ERR_WEB exception, and any other exception is rethrown.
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
using Xamarin.Essentials;

namespace WellaTor.Services
{
    class RouteService
    {
        public async Task<List<RouteSchedule>> GetRoutePointBegin(string shift)
        {
            using HttpClient client = new HttpClient();
            JObject jObject = null;
            List<RouteSchedule> lstRouteScheduleBegin = new List<RouteSchedule>();
            // The URL is built before the try block. A null shift makes Replace remove the
            // placeholder, so the request is sent with "shift=" and no value.
            string url = "https://api.example:8443/api/Route/GetRoutePointBegin?shift={shift}".Replace("{shift}", shift);

            try
            {
                // The token is read at call time, so User.securityToken must be set before any
                // method here runs. Each call creates its own HttpClient, so this header applies
                // only to this request.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                var response = await client.GetStringAsync(url);

                jObject = JObject.Parse(response);
                // GetValue returns null when RESULT is absent, and the ToString call then throws,
                // which lands in the general catch.
                if (jObject.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                    foreach (var jp in jObject[AppConstants.DATA].Children().ToList())
                        lstRouteScheduleBegin.Add(jp.ToObject<RouteSchedule>());
                else
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
            }
            catch (Exception wex) when (wex is WebException || wex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                // An exception thrown from this catch is not caught by the catch below, so callers
                // see only the ERR_WEB message.
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                // This catch also receives the ERR_DATA_LAYER exception thrown inside the try and
                // rethrows it to the caller.
                throw ex;
            }

            return lstRouteScheduleBegin;
        }

        public async Task<List<Route>> GetRoutesByShift(string shift)
        {
            using HttpClient client = new HttpClient();
            JObject jObject = null;
            List<Route> lstRoute = new List<Route>();
            string url = "https://api.example:8443/api/Route/GetRouteByShift?shift={shift}".Replace("{shift}", shift);

            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                var response = await client.GetStringAsync(url);

                jObject = JObject.Parse(response);
                if (jObject.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                    foreach (var jp in jObject[AppConstants.DATA].Children().ToList())
                        lstRoute.Add(jp.ToObject<Route>());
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

            return lstRoute;
        }

        public async Task<List<Route>> GetRouteData(string shift, long routeId)
        {
            using HttpClient client = new HttpClient();
            JObject jObject = null;
            List<Route> lstRoute = new List<Route>();
            // For shift "N" and routeId 7, this yields ...?shift=N&routeId=7. Every entry in the
            // reply's DATA array becomes one Route in the list.
            string url = "https://api.example:8443/api/Route/GetRouteData?shift={shift}&routeId={routeId}".Replace("{shift}", shift).Replace("{routeId}", routeId.ToString());

            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                var response = await client.GetStringAsync(url);

                jObject = JObject.Parse(response);
                if (jObject.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                    foreach (var jp in jObject[AppConstants.DATA].Children().ToList())
                        lstRoute.Add(jp.ToObject<Route>());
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

            // An OK reply with an empty DATA array returns an empty list, not null.
            return lstRoute; 
        }

        public async Task<string> SaveRoutePref(TPrefrence tPreference)
        {
            using HttpClient client = new HttpClient();
            JObject jObject = null;
            string result = "";

            try
            {
                var stringContent = new StringContent(JsonConvert.SerializeObject(tPreference), Encoding.UTF8, "application/json");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                // PostAsync, unlike GetStringAsync, does not throw on an error status, so the
                // status is checked by hand below.
                HttpResponseMessage response = await client.PostAsync("https://api.example:8443/api/Route/SaveRoutePref", stringContent);
                // The body is parsed before the status check. A non-JSON error body therefore
                // throws a parse exception here instead of reaching the HttpRequestException
                // below.
                jObject = JObject.Parse(await response.Content.ReadAsStringAsync());

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    if (jObject[AppConstants.RESULT].ToString() != AppConstants.OK)
                        throw new Exception(AppConstants.ERR_DATA_LAYER);

                    // DATA is returned as JSON text. A string value comes back without quotes,
                    // while an object or array comes back as indented JSON.
                    result = jObject[AppConstants.DATA].ToString();
                }
                else
                    throw new HttpRequestException("No se pudo conectar");
            }
            catch (Exception wex) when (wex is WebException || wex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // The result is empty only when DATA's text is empty, because every other path either
            // assigns it or throws.
            return result;
        }
    } 
}
