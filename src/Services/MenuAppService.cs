/*
 * Fetches the menu configuration for one menu group and returns it as a list of MenuApp items. The
 * request carries the static User.securityToken as a bearer token. The envelope's RESULT must
 * equal AppConstants.OK or the call fails with ERR_DATA_LAYER; socket-level network failures
 * become ERR_WEB.
 */
using WellaTor.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace WellaTor.Services
{
    class MenuAppService
    {
        /// <summary>
        /// Retorna la configuración de los menús a mostrar
        /// IN: string menuGrp
        /// OUT: List<MenuApp>
        /// </summary>
        public async Task<List<MenuApp>> GetMenuToShow(string menuGrp)
        {

            using HttpClient client = new HttpClient();
            JObject o = null;
            var menuAppList = new List<MenuApp>();
            string requestUri = "https://api.employee-portal.example:8443/api/MenuApp/GetMenuConf?menuGrp={menuGrp}";

            try
            {

                // menuGrp is inserted into the query without URL encoding.
                requestUri = requestUri.Replace("{menuGrp}", menuGrp);
                //Asignar cabecera de autorización
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                o = JObject.Parse(await client.GetStringAsync(requestUri));
                if (o.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    // Each element of the DATA array becomes one MenuApp. An empty array gives an
                    // empty list, while a missing DATA property makes o[...] null and the loop
                    // throw.
                    foreach (var item in o[AppConstants.DATA].Children().ToList())
                    {
                        menuAppList.Add(item.ToObject<MenuApp>());
                    }
                }
                else
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }
            }
            catch (Exception ex) when (ex is System.Net.WebException || ex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return menuAppList;
        }
    }
}
