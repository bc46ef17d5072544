/*
 * Wraps three rating endpoints: listing the options for a service type, posting a rating, and
 * fetching the employee's pending order to rate. Each call builds its own HttpClient and sends
 * User.securityToken as a bearer token. It accepts the body only when the envelope's RESULT equals
 * AppConstants.OK and throws ERR_DATA_LAYER otherwise. Socket-level failures become an exception
 * carrying ERR_WEB, and every other exception reaches the caller.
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

namespace WellaTor.Services
{
    public class RatingService
    {
        public async Task<List<RatingOptions>> GetServiceOptions(string serviceType)
        {
            using HttpClient httpClient = new HttpClient();
            JObject jsonResult = null;
            List<RatingOptions> options = new List<RatingOptions>();
            string apiUrl = @"https://ws.employee-portal.example:8443/api/Rating/GetServiceOptions?serviceType={serviceType}";
            // serviceType is inserted exactly as given, without URL encoding, so characters such
            // as & or spaces change the query.
            apiUrl = apiUrl.Replace("{serviceType}", serviceType);
            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                var result = await httpClient.GetStringAsync(apiUrl);
                jsonResult = JObject.Parse(result);
                // Each element of the DATA array becomes a RatingOptions. An empty array returns
                // an empty list rather than throwing.
                if (jsonResult.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    foreach (var option in ((JArray)jsonResult[AppConstants.DATA]).Children().ToList())
                    {
                        options.Add(option.ToObject<RatingOptions>());
                    }
                }
                else throw new Exception(AppConstants.ERR_DATA_LAYER);
            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException) { throw new Exception(AppConstants.ERR_WEB); }
            catch (Exception ex) { throw ex; }

            return options;
        }
        
        /// <summary>
        /// Sends the rating as JSON and returns DATA as text. Success needs both a 200 status and a
        /// RESULT equal to OK.
        /// </summary>
        public async Task<string> PostRating(RatingView ratingView)
        {
            using HttpClient httpClient = new HttpClient();
            JObject jsonResult = null;
            string data = "";
            string apiUrl = "https://ws.employee-portal.example:8443/api/Rating/PostRating";
            HttpResponseMessage response;
            try
            {
                string strJSON = JsonConvert.SerializeObject(ratingView);
                var content = new StringContent(strJSON, Encoding.UTF8, "application/json");

                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                response = await httpClient.PostAsync(apiUrl, content);
                // The reply is parsed before the status check, so a non-JSON error body fails here
                // with a parse exception instead of reaching the HttpRequestException below.
                jsonResult = JObject.Parse(await response.Content.ReadAsStringAsync());
                
                if(response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    if (jsonResult[AppConstants.RESULT].ToString() != AppConstants.OK) throw new Exception(AppConstants.ERR_DATA_LAYER);
                    else
                        data = jsonResult[AppConstants.DATA].ToString();
                }
                else
                    throw new HttpRequestException("No se pudo conectar al webservice");

               

            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException) { throw new Exception(AppConstants.ERR_WEB); }
            catch (Exception ex) { throw ex; }

            return data;
        }

        /// <summary>
        /// Looks up the order waiting for a rating for User.employeeNumber. dinnerOrder starts as
        /// null and is replaced only when RESULT is OK.
        /// </summary>
        public async Task<DinnerOrder> GetPendingRate()
        {
            using HttpClient httpClient = new HttpClient();
            JObject jsonResult = null;
            DinnerOrder dinnerOrder = null;
            string apiUrl = "https://ws.employee-portal.example:8443/api/Rating/GetPendingRate?employeeId={employeeId}";
            apiUrl = apiUrl.Replace("{employeeId}", User.employeeNumber);
            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                var result = await httpClient.GetStringAsync(apiUrl);
                jsonResult = JObject.Parse(result);
                // DATA is turned back into JSON text and deserialized into DinnerOrder, so its
                // shape must match that model's properties.
                if (jsonResult.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK) dinnerOrder = JsonConvert.DeserializeObject<DinnerOrder>(jsonResult[AppConstants.DATA].ToString());
                else throw new Exception(AppConstants.ERR_DATA_LAYER);
            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException) { throw new Exception(AppConstants.ERR_WEB); }
            catch (Exception ex) { throw ex; }

            return dinnerOrder;
        }

    }
}
