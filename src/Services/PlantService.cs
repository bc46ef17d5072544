/*
 * Downloads the list of plants with a GET that carries a bearer token, and maps each element of
 * the DATA array to a Plant once the envelope's RESULT equals AppConstants.OK.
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
    class PlantService
    {
        public async Task<List<Plant>> GetPlants()
        {
            using HttpClient httpClient = new HttpClient();
            List<Plant> plants = new List<Plant>();
            string apiUrl = "https://ws.employee-portal.example:8443/api/Plant/GetPlants/";

            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                
                var result = await httpClient.GetStringAsync(apiUrl);
                JObject jsonResult = JObject.Parse(result);

                if (jsonResult.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK) throw new Exception(AppConstants.ERR_DATA_LAYER);

                // DATA is cast to JArray, so it must be an array; an empty array gives an empty
                // list. Connection failures become ERR_WEB, and other exceptions pass through to
                // the caller unchanged.
                foreach (var plant in ((JArray)jsonResult[AppConstants.DATA]).Children().ToList())
                {
                    plants.Add(plant.ToObject<Plant>());
                }
            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException) { throw new Exception(AppConstants.ERR_WEB); }
            catch (Exception ex) { throw ex; }
            return plants;
        }
    }
}
