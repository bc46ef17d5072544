/*
 * Downloads the weekly menu using the static User.securityToken as bearer token and returns it as
 * a list of MenuWeekly entries. It fails with ERR_DATA_LAYER when RESULT is not AppConstants.OK
 * and with ERR_WEB on socket-level network errors.
 */
using WellaTor.Models;
using Newtonsoft.Json.Linq;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace WellaTor.Services
{
    class MenuWeeklyService
    {
        /// <summary>
        /// Retorna el menú semanal
        /// OUT : List<MenuWeekly>
        /// </summary>
        public async Task<List<MenuWeekly>> GetWeeklyMenu()
        {
            using HttpClient client = new HttpClient();
            JObject json = null;
            List<MenuWeekly> lista = new List<MenuWeekly>();
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                var response = await client.GetStringAsync("https://api.employee-portal.example:8443/api/MenuWeekly/GetWeekMenu/");
                json = JObject.Parse(response);
                if (json.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK)
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }

                // The whole DATA array is converted in a single ToObject call rather than item by
                // item, keeping the array's order.
                lista = json[AppConstants.DATA].ToObject<List<MenuWeekly>>();
            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lista;
        }
    }
}
