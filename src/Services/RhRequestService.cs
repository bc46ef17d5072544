/*
 * Works with the HR request endpoints: the list of request types, an employee's requests, sending
 * a new request, and the instruction text for a type. Each call creates its own HttpClient and
 * authenticates with User.securityToken as a bearer token. It uses the payload only when the
 * envelope's RESULT equals AppConstants.OK. Socket-level failures are replaced by an exception
 * carrying ERR_WEB, other failures propagate, and sending a request signals success only by not
 * throwing.
 */
using WellaTor.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace WellaTor.Services
{
    class RhRequestService
    {
        public async Task<List<string>> GetRhRequestType()
        {
            using HttpClient httpClient = new HttpClient();
            JObject jsonResult = null;
            List<string> options = new List<string>();
            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                var result = await httpClient.GetStringAsync("https://ws.employee-portal.example:8443/api/RhRequest/GetRhRequestType");
                jsonResult = JObject.Parse(result);

                // DATA is converted directly to a list of strings, so it must be a JSON array
                // whose values convert to string.
                if (jsonResult.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                    options = jsonResult[AppConstants.DATA].ToObject<List<string>>();
                else throw new Exception(AppConstants.ERR_DATA_LAYER);
            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException) { throw new Exception(AppConstants.ERR_WEB); }
            catch (Exception ex) { throw ex; }

            return options;
        }

        /// <summary>
        /// Here the employee number comes from the caller rather than from User, and it is appended
        /// to the query string without encoding.
        /// </summary>
        public async Task<List<RhRequests>> GetUserRhRequest(string employeeNum)
        {
            using HttpClient httpClient = new HttpClient();
            List<RhRequests> rhRequests = new List<RhRequests>();
            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                var result = await httpClient.GetStringAsync("https://ws.employee-portal.example:8443/api/RhRequest/GetUserRhRequest?employeeNum=" + employeeNum);
                JObject jsonResult = JObject.Parse(result);
                // On OK, DATA is converted in one call to a list of RhRequests, which replaces the
                // empty list created above.
                if (jsonResult.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK) throw new Exception(AppConstants.ERR_DATA_LAYER);
                else
                    rhRequests = jsonResult[AppConstants.DATA].ToObject<List<RhRequests>>();
            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException) { throw new Exception(AppConstants.ERR_WEB); }
            catch (Exception ex) { throw ex; }
            return rhRequests;
        }

        /// <summary>
        /// Returns no value. A 200 with RESULT OK completes normally, a 200 with any other RESULT
        /// throws ERR_DATA_LAYER, and any other status throws ERR_CON_LAYER.
        /// </summary>
        public async Task PostRhRequest(RhRequests rhRequest)
        {
            using HttpClient httpClient = new HttpClient();
            try
            {
                string strJSON = JsonConvert.SerializeObject(rhRequest);
                StringContent content = new StringContent(strJSON, Encoding.UTF8, "application/json");

                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                // The using declaration disposes of the response when the method exits, which is
                // after its body has been read.
                using var response = await httpClient.PostAsync("https://ws.employee-portal.example:8443/api/RhRequest/PostRhRequest/", content);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var data = await response.Content.ReadAsStringAsync();
                    JObject jsonResult = JObject.Parse(data);
                    if (jsonResult.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK) throw new Exception(AppConstants.ERR_DATA_LAYER);
                }
                else throw new Exception(AppConstants.ERR_CON_LAYER);
            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException) { throw new Exception(AppConstants.ERR_WEB); }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Returns the instruction text for inType. data first holds the raw response body and is
        /// then overwritten with the DATA field, so on success the raw JSON is never returned.
        /// </summary>
        public async Task<string> GetInstructions(string inType)
        {
            string data = "";
            using HttpClient httpClient = new HttpClient();
            string apiUrl = "https://ws.employee-portal.example:8443/api/RhRequest/GetInstructions?inType={inType}";
            try
            {
                // The placeholder is replaced inside the try block, with inType used as given and
                // without encoding.
                apiUrl = apiUrl.Replace("{inType}", inType);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                data = await httpClient.GetStringAsync(apiUrl);
                JObject jsonResult = JObject.Parse(data);
                if (jsonResult.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK) throw new Exception(AppConstants.ERR_DATA_LAYER);
                else
                    data = jsonResult[AppConstants.DATA].ToString();
            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException) { throw new Exception(AppConstants.ERR_WEB); }
            catch (Exception ex) { throw ex; }
            return data;
        }
    }
}
