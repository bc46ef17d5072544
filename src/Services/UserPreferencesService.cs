/*
 * Sends a user's preferences as JSON in a POST to the preference endpoint, using the shared bearer
 * token. It returns the text of the DATA field when the server answers 200 with RESULT equal to
 * AppConstants.OK. Any other status becomes an HttpRequestException, a bad RESULT an
 * ERR_DATA_LAYER exception, and socket failures ERR_WEB.
 */
using WellaTor.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace WellaTor.Services
{
    public class UserPreferencesService
    {
        public async Task<string> PostPreference(UserPreferences userPref)
        {
            using HttpClient client = new HttpClient();

            JObject content = null;

            string RegId = "";

            try
            {
                var jsonString = JsonConvert.SerializeObject(userPref);

                var httpContent = new StringContent(jsonString, Encoding.UTF8,
                                                    "application/json");

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                // The response is disposed when the method ends, and its body is read only for
                // status 200, so an error body need not be JSON.
                using var response = await client.PostAsync("https://ws.example:8443/api/Preference/Preference/", httpContent);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    content = JObject.Parse(await response.Content.ReadAsStringAsync());
                    if (content[AppConstants.RESULT].ToString() != AppConstants.OK)
                    {
                        throw new Exception(AppConstants.ERR_DATA_LAYER);
                    }

                    RegId = content[AppConstants.DATA].ToString();
                }
                else
                {
                    // This exception has no inner exception, so the network filter does not match
                    // it and the general catch rethrows it.
                    throw new HttpRequestException("No se pudo conectar");
                }

            }
            catch (Exception e) when (e is WebException || e.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception e)
            {
                throw e;
            }

            return RegId;
        }
    }
}
