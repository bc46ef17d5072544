/*
 * Asks an external GPS tracking API for a tracker's last known position and copies its latitude
 * and longitude into a RoutePoint. The call authenticates with User.gpsToken in the query string
 * instead of a bearer header.
 */
using WellaTor.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace WellaTor.Services
{
    public class PlatFormService
    {

        public async Task<RoutePoint> GetLastPoint(long trackerId)
        {
            using HttpClient httpClient = new HttpClient();
            JObject jsonResult = null;
            RoutePoint routePoint = new RoutePoint();

            try
            {
                string apiUrl = "https://api.navixy.com/v2/tracker/get_last_gps_point?hash={hash}&tracker_id={tracker_id}";
                apiUrl = apiUrl.Replace("{hash}", User.gpsToken).Replace("{tracker_id}", trackerId.ToString());

                var result = await httpClient.GetStringAsync(apiUrl);
                jsonResult = JObject.Parse(result);

                // The success flag is compared as text against both "True" and "true". This
                // accepts either a JSON boolean, which Json.NET renders as "True", or a lowercase
                // string. When the flag is anything else, the RoutePoint is returned as
                // constructed, with neither lat nor lng assigned here.
                if (jsonResult.GetValue(AppConstants.SUCCESS).ToString() == "True" || jsonResult.GetValue(AppConstants.SUCCESS).ToString() == "true")
                {
                    var lastPoint = jsonResult["value"];
                    routePoint.lat = double.Parse(lastPoint["lat"].ToString());
                    routePoint.lng = double.Parse(lastPoint["lng"].ToString());
                }
            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException) { throw new Exception(AppConstants.ERR_WEB); }
            catch (Exception ex) { throw ex; }
            return routePoint;
        }
    }
}
