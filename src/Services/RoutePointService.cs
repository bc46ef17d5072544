/*
 * Fetches the route points for one route and shift from the REST API as a list of RoutePoint
 * objects. GetRoutePoints sends an authenticated GET and expects a JSON envelope. When its RESULT
 * field equals AppConstants.OK, each element under DATA is converted. Any other RESULT becomes an
 * ERR_DATA_LAYER exception, and transport failures become ERR_WEB.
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
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace WellaTor.Services
{
    public class RoutePointService
    {
        public async Task<List<RoutePoint>> GetRoutePoints(long routeId, string shift)
        {
            using HttpClient client = new HttpClient();
            JObject jObject = null;
            List<RoutePoint> lstRoutePoints = new List<RoutePoint>();

            try
            {
                // The placeholders are replaced verbatim, so routeId 12 and shift "M" give
                // ...?id=12&shift=M. The shift value must already be usable in a query string.
                string url = "https://api.example:8443/api/RoutePoint/GetRoutePoints?id={id}&shift={shift}".Replace("{id}", routeId.ToString()).Replace("{shift}", shift);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                var response = await client.GetStringAsync(url);

                jObject = JObject.Parse(response);
                if (jObject.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                    foreach (var jp in jObject[AppConstants.DATA].Children().ToList())
                        lstRoutePoints.Add(jp.ToObject<RoutePoint>());
                else
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
            }
            catch (Exception wex) when (wex is WebException || wex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                // GetStringAsync reports transport failures as HttpRequestException over a socket
                // failure; those and a WebException take this branch, other failures fall to the
                // general catch.
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                // This catch receives the ERR_DATA_LAYER throw above, a JSON parse error, or the
                // HttpRequestException that GetStringAsync raises on a non-success status. Only
                // the message is carried into the new exception.
                throw new Exception(ex.Message);
            }

            return lstRoutePoints;
        }
    }
}
