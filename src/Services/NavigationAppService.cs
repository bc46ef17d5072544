/*
 * Records that an employee opened a module by calling the HistNav API with both values in the
 * query string and the static User.securityToken as bearer token. Success returns AppConstants.OK;
 * a non-OK RESULT throws ERR_LOG_NAVIGATION, and socket-level network errors throw ERR_WEB.
 */
using WellaTor.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace WellaTor.Services
{
    class NavigationAppService
    {
        /// <summary>
        /// Registra la navegación del empleado en un módulo
        /// IN: string employee, string module
        /// OUT: string
        /// </summary>
        public async Task<string> SetNavigation(string employee, string module)
        {
            string navigationResponse = "";
            using HttpClient client = new HttpClient();
            JObject o = null;
            string requestUri = "https://api.employee-portal.example:8443/api/HistNav/HistNavUser?employeeNum={employee}&module={module}";

            try
            {

                // Placeholders are replaced in order, employee first and then module, with no URL
                // encoding of either value.
                requestUri = requestUri.Replace("{employee}", employee).Replace("{module}", module);
                //Asignar cabecera de autorización
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                o = JObject.Parse(await client.GetStringAsync(requestUri));
                if (o.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    // The constant is returned instead of the server's text, so callers get
                    // exactly AppConstants.OK on success.
                    navigationResponse = AppConstants.OK;
                }
                else
                {
                    throw new Exception(AppConstants.ERR_LOG_NAVIGATION);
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

            return navigationResponse;
        }
    }
}
