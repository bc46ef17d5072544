/*
 * Loads the list of classifications from the web API, authorized with the static user token, and
 * converts each entry of the data array into a Clasification model. Before an entry is added, a
 * non-empty icon value is replaced by what FontAwesome.ReturnCodeIcon returns for it. A non-OK
 * result raises ERR_DATA_LAYER, socket-level failures raise ERR_WEB, and anything else is
 * rethrown.
 */
namespace WellaTor.Services
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;

    public class ClasificationService
    {
        public async Task<List<Models.Clasification>> GetClasification()
        {
            using HttpClient httpClient = new HttpClient();
            List<Models.Clasification> result = new List<Models.Clasification>();

            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Models.User.securityToken);
                string json = await httpClient.GetStringAsync("https://ws.employee-portal.example:8443/api/Clasification/GetClasifications/");

                var o = JObject.Parse(json);

                if ((o.GetValue(AppConstants.RESULT)).ToString() != AppConstants.OK)
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }

                foreach (var item in o[AppConstants.DATA].Children().ToList())
                {
                    var clasification = item.ToObject<Models.Clasification>();
                    // Null or empty icons skip the conversion and are kept as received, so
                    // ReturnCodeIcon is only called with non-empty text.
                    if (!string.IsNullOrEmpty(clasification.icon))
                        clasification.icon = Models.Constants.FontAwesome.ReturnCodeIcon(clasification.icon);
                    result.Add(clasification);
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
    }
}
