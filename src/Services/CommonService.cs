/*
 * Wraps three authorized GET calls to the common API endpoints: one returns a token string, one
 * returns the parameter list for a named module, and one returns a single parameter. Each call
 * builds its own HttpClient and sends the static Models.User.securityToken as a Bearer header. It
 * parses the JSON envelope and reads its data member only when the result member equals
 * AppConstants.OK. The class holds no fields, so the methods share no state with each other beyond
 * that static token.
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

    class CommonService
    {
        public async Task<string> GetTransportationToken()
        {
            string result = "";
            using HttpClient httpClient = new HttpClient();
            JObject o = null;
            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Models.User.securityToken);
                // result first holds the raw response body and is overwritten below with the data
                // member, so the method never returns the envelope itself.
                result = await httpClient.GetStringAsync("https://ws.employee-portal.example:8443/api/Common/GetPlatformTk");
                o = JObject.Parse(result);

                if ((o.GetValue(AppConstants.RESULT)).ToString() != AppConstants.OK)
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }
                // ToString on a JSON string value gives its text without quotes, while an object
                // or array under data comes back as formatted JSON text.
                result = o[AppConstants.DATA].ToString();
            }
            catch (Exception wex) when (wex is System.Net.WebException || wex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                // This also matches socket errors wrapped in an HttpRequestException, because
                // GetBaseException walks down to the innermost exception.
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        public async Task<List<Models.Parameter>> GetParamsModule(string module)
        {
            using HttpClient httpClient = new HttpClient();
            JObject o = null;
            List<Models.Parameter> result = new List<Models.Parameter>();

            string url = "https://ws.employee-portal.example:8443/api/Common/GetParametersConf?inConf={inConf}";
            // The module text is inserted without URL escaping; a null module replaces the
            // placeholder with nothing, leaving inConf empty.
            url = url.Replace("{inConf}", module);

            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Models.User.securityToken);
                o = JObject.Parse(await httpClient.GetStringAsync(url));

                if ((o.GetValue(AppConstants.RESULT)).ToString() == AppConstants.OK)
                {
                    foreach (var item in o[AppConstants.DATA].Children().ToList())
                        result.Add(item.ToObject<Models.Parameter>());
                }
                else
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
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

        public async Task<Models.Parameter> GetParamsRhsys()
        {
            using HttpClient httpClient = new HttpClient();
            JObject o = null;

            string url = "https://ws.employee-portal.example:8443/api/Common/GetStringFlagRhsys";
            // This placeholder is replaced on success, and the method throws otherwise, so callers
            // never receive this initial empty instance.
            Models.Parameter result = new Models.Parameter();

            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Models.User.securityToken);
                o = JObject.Parse(await httpClient.GetStringAsync(url));

                if ((o.GetValue(AppConstants.RESULT)).ToString() == AppConstants.OK)
                {
                    result = o[AppConstants.DATA].ToObject<Models.Parameter>();
                }
                else
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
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
