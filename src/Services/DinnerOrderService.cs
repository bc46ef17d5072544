/*
 * Sends dinner orders to the web API and reads an integer value for an employee. Both calls create
 * their own HttpClient, send the static user token as a Bearer header, and read the same
 * result/data JSON envelope. SetOrder posts the order as JSON and returns the data member as text.
 * GetUserChecked parses data as an int.
 */
namespace WellaTor.Services
{
    using System;
    using System.Text;
    using System.Net.Http;
    using System.Net;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;

    class DinnerOrderService
    {
        public async Task<string> SetOrder(Models.DinnerOrder dinnerOrder)
        {
            using HttpClient HttpClient = new HttpClient();
            JObject json = null;
            string result = "";

            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(dinnerOrder), Encoding.UTF8, "application/json");
                HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Models.User.securityToken);
                using HttpResponseMessage response = await HttpClient.PostAsync("https://ws.employee-portal.example:8443/api/DinnerOrder/SetDinner", content);
                // Only status 200 is accepted. Any other code, including other 2xx codes, throws
                // an HttpRequestException with no inner exception; that exception fails the socket
                // filter and is rethrown unchanged by the general catch.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    json = JObject.Parse(await response.Content.ReadAsStringAsync());
                    if (json[AppConstants.RESULT].ToString() != AppConstants.OK)
                    {
                        // The message here is the result text the server sent, not ERR_DATA_LAYER,
                        // so the caller receives that value directly.
                        throw new Exception(json[AppConstants.RESULT].ToString());
                    }
                    result = json[AppConstants.DATA].ToString();
                }
                else
                {
                    throw new HttpRequestException("No se pudo conectar");
                }
            }
            catch (Exception wex) when (wex is System.Net.WebException || wex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        public async Task<int> GetUserChecked(int employeeId)
        {
            using HttpClient HttpClient = new HttpClient();
            int result = 0;

            string url = "https://ws.employee-portal.example:8443/api/DinnerOrder/GetUserCheck?employeeId={employeeId}";
            url = url.Replace("{employeeId}", employeeId.ToString());

            try
            {
                HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Models.User.securityToken);
                var json = JObject.Parse(await HttpClient.GetStringAsync(url));

                if (json.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK)
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }

                // The data text must be a plain integer; for example, data 2 parses to 2, while a
                // non-numeric value throws a FormatException that the general catch rethrows.
                result = int.Parse(json[AppConstants.DATA].ToString());
            }
            catch (Exception wex) when (wex is System.Net.WebException || wex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
    }
}
