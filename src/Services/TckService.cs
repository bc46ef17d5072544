/*
 * Reads route points and coordinates for one tck id from the web API. Both methods follow the same
 * path: they fill the id into the query string, send a GET with User.securityToken as the bearer
 * token, require RESULT to equal AppConstants.OK, then map each DATA element to a model object.
 * They share no state, and each one creates and disposes its own HttpClient.
 */
using System;
using WellaTor.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace WellaTor.Services
{
    public class TckService
    {
        public async Task<List<RoutePoint>> GetRouteTck(int tckId)
        {
            using HttpClient client = new HttpClient();

            JObject content = null;
            List<RoutePoint> routes = new List<RoutePoint>();
            // The id is filled in before the try block; for example, tckId 7 gives a query ending
            // in GetRouteTck?tckId=7.
            string URL = "https://ws.example:8443/api/Tck/GetRouteTck?tckId={tckId}".Replace("{tckId}", tckId.ToString());

            try
            {

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                var response = await client.GetStringAsync(URL);

                content = JObject.Parse(response);

                // If the RESULT key is missing, GetValue returns null and the ToString call
                // throws; the general catch rethrows that exception unchanged.
                if (content.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK)
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }

                foreach (var data in content[AppConstants.DATA].Children().ToList())
                {
                    routes.Add(data.ToObject<RoutePoint>());
                }
            }

            catch (Exception e) when (e is WebException || e.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception e)
            {
                throw e;
            }

            return routes;
        }

        public async Task<List<Tck>> GetCoordsTck(int tckId)
        {
            using HttpClient client = new HttpClient();

            JObject content = null;
            List<Tck> coords = new List<Tck>();
            string URL = "https://ws.example:8443/api/Tck/GetCoordsTck?tckId={tckId}".Replace("{tckId}", tckId.ToString());

            try
            {

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                var response = await client.GetStringAsync(URL);

                content = JObject.Parse(response);

                if (content.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK)
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }

                foreach (var data in content[AppConstants.DATA].Children().ToList())
                {
                    // The list holds one Tck per DATA element, in response order.
                    coords.Add(data.ToObject<Tck>());
                }
            }

            catch (Exception e) when (e is WebException || e.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception e)
            {
                // Network failures are mapped by the filter above; everything else, including
                // ERR_DATA_LAYER, passes through as the same exception object.
                throw e;
            }

            return coords;
        }
    }

}
