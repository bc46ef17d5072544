/*
 * Fetches the weekly menu from a remote API with a bearer token and returns a list of WeeklyMenu,
 * one per child of the data field. A non-OK result becomes an exception with the ERR_DATA_LAYER
 * message, and a lost connection becomes one with ERR_WEB. Each call uses its own HttpClient.
 */
using WellaTor.Models;
using WellaTor.MarkupExtensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;

namespace WellaTor.Services
{
    class WeeklyMenuService
    {
        //Obtengo menú semanal obtenido
        public async Task<List<WeeklyMenu>> GetMenuOfDay()
        {          

            using HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", User.securityToken);

            JObject jsonObj = null;           

            var url = "https://api.example:8443/api/WeeklyMenu/get";

            // Returned empty when the data field has no children.
            var menuDay = new List<WeeklyMenu>();

            try
            {
                string resultService = await client.GetStringAsync(url);

                jsonObj = JObject.Parse(resultService);

                if (jsonObj.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    foreach (var item in jsonObj[AppConstants.DATA].Children().ToList())
                    {
                        menuDay.Add(item.ToObject<WeeklyMenu>());
                    }
                }
                else
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }
            }
            catch (Exception e) when (e is WebException || e.GetBaseException() is System.Net.Sockets.SocketException)
            {
                // Reached when the request fails with a WebException, or with an exception whose
                // base is a SocketException, such as a refused connection; an error status code
                // doesn't qualify.
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return menuDay;
        }
    }
}
