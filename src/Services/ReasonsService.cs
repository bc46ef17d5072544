/*
 * Fetches the reasons for a given complaint type with a GET that carries a bearer token, and turns
 * each element of the DATA array into a Reasons object once the envelope's RESULT equals
 * AppConstants.OK.
 */
using WellaTor.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace WellaTor.Services
{
    class ReasonsService
    {
        public async Task<List<Reasons>> GetReasons(string complaintType)
        {
            using System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
            JObject jsonResult = null;
            List<Reasons> reasons = new List<Reasons>();
            
            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                // complaintType is appended to the query string without encoding. A RESULT other
                // than OK throws ERR_DATA_LAYER, socket failures become ERR_WEB, and an empty DATA
                // array returns an empty list.
                var result = await httpClient.GetStringAsync("https://ws.employee-portal.example:8443/api/Reasons/GetReasons?complaintType=" + complaintType);
                jsonResult = JObject.Parse(result);
                if (jsonResult.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    foreach (var reason in ((JArray)jsonResult[AppConstants.DATA]).Children().ToList())
                    {
                        reasons.Add(reason.ToObject<Reasons>());
                    }
                }
                else throw new Exception(AppConstants.ERR_DATA_LAYER);
            }
            catch (Exception ex) when (ex is System.Net.WebException || ex.GetBaseException() is System.Net.Sockets.SocketException) { throw new Exception(AppConstants.ERR_WEB); }
            catch (Exception ex) { throw ex; }

            return reasons;
        }
    }
}
