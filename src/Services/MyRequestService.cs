/*
 * Lists the service requests for the employee number held in the static User.employeeNumber,
 * authorizing with User.securityToken. Each DATA element of an OK envelope becomes a
 * MyRequestServ. A non-OK RESULT throws ERR_DATA_LAYER, and socket-level network errors throw
 * ERR_WEB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using WellaTor.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WellaTor.Services
{
    class MyRequestService
    {
        /// <summary>
        /// Retorna los servicios solicitados por el usuario
        /// OUT : List<MyRequestServ>
        /// </summary>
        public async Task<List<MyRequestServ>> GetMyServices()
        {

            using HttpClient client = new HttpClient();
            JObject jresult = null;
            List<MyRequestServ> myServices = new List<MyRequestServ>();
            string requestUri = "https://api.employee-portal.example:8443/api/MyRequest/GetUserServicesRequest?user={user}";

            try
            {
                // Both static User values are read at call time, so they must be set before this
                // runs. A null employeeNumber makes Replace remove the placeholder, sending an
                // empty user value.
                requestUri = requestUri.Replace("{user}", User.employeeNumber);
                //Asignar cabecera de autorización
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                jresult = JObject.Parse(await client.GetStringAsync(requestUri));
                if (jresult.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    foreach (var item in jresult[AppConstants.DATA].Children().ToList())
                    {
                        myServices.Add(item.ToObject<MyRequestServ>());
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

            return myServices;
        }
    }
}
