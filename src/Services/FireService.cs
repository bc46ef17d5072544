/*
 * Posts JSON bodies to the employee API: a service complaint, and a Fire record sent to the
 * SetTokenFireBase endpoint. Both methods serialize the argument with Json.NET and attach the
 * shared bearer token. Each parses the reply envelope and returns its data field as a string only
 * when the status is 200 and the result equals AppConstants.OK.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using WellaTor.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WellaTor.Services
{
    class FireService
    {
        public async Task<string> PostComplaint(ServiceComplaint serviceComplaint)
        {
            using HttpClient client = new HttpClient();
            JObject objectGlobal = null;
            string response = "";

            try
            {
                StringContent content = new StringContent(JsonConvert.SerializeObject(serviceComplaint), Encoding.UTF8, "application/json");

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                HttpResponseMessage httpResponse = await client.PostAsync("https://employee-api.example:8443/api/ServiceComplaint/PostComplaint/", content);

                // PostAsync does not throw on an error status, so the body is parsed before the
                // status check. A non-JSON error page therefore fails in JObject.Parse and is
                // rethrown by the general catch.
                objectGlobal = JObject.Parse(await httpResponse.Content.ReadAsStringAsync());

                // Only exactly 200 counts as success; other 2xx codes such as 201 take the else
                // branch.
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                
                    if (objectGlobal[AppConstants.RESULT].ToString() != AppConstants.OK)
                    {
                        throw new Exception(AppConstants.ERR_DATA_LAYER);
                    }

                    // A string data value comes back as its text, while an object or array comes
                    // back as JSON text.
                    response = objectGlobal[AppConstants.DATA].ToString();
            
                }
                else
                {
                    // This exception has no inner socket exception, so the filter below skips it
                    // and it leaves through the general catch instead of as ERR_WEB.
                    throw new HttpRequestException("No se pudo conectar");
                }
            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return response;


        }

        /// <summary>
        /// Follows the same flow as PostComplaint against the Fire endpoint, so the same status and
        /// parsing rules apply.
        /// </summary>
        public async Task<string> SetTokenFireBase(Fire fireUser)
        {
            using HttpClient client = new HttpClient();
            JObject objectGlobal = null;
            string response = "";

            try
            {
                StringContent content = new StringContent(JsonConvert.SerializeObject(fireUser), Encoding.UTF8, "application/json");

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                HttpResponseMessage httpResponse = await client.PostAsync("https://employee-api.example:8443/api/Fire/SetTokenFireBase/", content);

                objectGlobal = JObject.Parse(await httpResponse.Content.ReadAsStringAsync());

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {

                    if (objectGlobal[AppConstants.RESULT].ToString() != AppConstants.OK)
                    {
                        throw new Exception(AppConstants.ERR_DATA_LAYER);
                    }

                    response = objectGlobal[AppConstants.DATA].ToString();

                }
                else
                {
                    throw new HttpRequestException("No se pudo conectar");
                }
            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return response;


        }
    }
}
