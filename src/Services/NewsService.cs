/*
 * Talks to the News API. GetNews lists the news for the employee in User.employeeNumber and
 * prepares each item for display, SetViewCounter posts a like or view action, and GetNewsInfoEmp
 * fetches one employee's action data for a news item. All three send User.securityToken as bearer
 * token and treat any RESULT other than AppConstants.OK as ERR_DATA_LAYER; socket-level failures
 * become ERR_WEB.
 */
using WellaTor.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace WellaTor.Services
{
    class NewsService
    {
        /// <summary>
        /// Obtiene la todas las noticias disponibles
        /// OUT List<News>
        /// </summary>
        public async Task<List<News>> GetNews()
        {
            using HttpClient client = new HttpClient();
            JObject o = null;
            List<News> newsWithImages = new List<News>();
            string requestUri = "https://api.employee-portal.example:8443/api/News/GetNews?user={user}".Replace("{user}", User.employeeNumber);
            try
            {
                //Asignar cabecera de autorización
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                o = JObject.Parse(await client.GetStringAsync(requestUri));
                if (o.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK)
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }

                foreach (var item in o[AppConstants.DATA].Children().ToList())
                {
                    var newsInformation = item.ToObject<News>();
                    // The API returns only a file name; prefixing it with the image endpoint makes
                    // a full image address. For example, banner.jpg becomes that endpoint with
                    // fileName=banner.jpg, unencoded.
                    newsInformation.imagenSrc = "https://api.employee-portal.example:8443/api/ImageServe/GetImageNews?fileName=" + newsInformation.imagenSrc;
                    // showPriority is true only when priority is exactly 42, so 42 gives true
                    // while 41 or 43 give false.
                    newsInformation.showPriority = newsInformation.priority == 42 ? true : false;
                    // showLikeIt is true for any positive hasLikeIt; for example, 3 gives true,
                    // while 0 or a negative count gives false.
                    newsInformation.showLikeIt = newsInformation.hasLikeIt > 0 ? true : false;
                    newsWithImages.Add(newsInformation);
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
            return newsWithImages;
        }


        /// <summary>
        /// Registra a una persona que ha dado like o visto una noticia
        /// IN NewsAction newsAction
        /// OUT string
        /// </summary>
        public async Task<string> SetViewCounter(NewsAction newsAction)
        {
            using HttpClient client = new HttpClient();
            JObject o = null;
            string response = "";
            string requestURi = "https://api.employee-portal.example:8443/api/News/SetViewCounter/";
            try
            {
               
                var json = JsonConvert.SerializeObject(newsAction);

                // The content and the response are both disposed when the method exits, after the
                // body has been read.
                using var content = new StringContent(json, Encoding.UTF8, "application/json");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                using var responsePost = await client.PostAsync(requestURi, content);
                // Only status 200 counts as success; any other status, including 204, goes to the
                // else branch.
                if (responsePost.StatusCode == HttpStatusCode.OK)
                {
                    o = JObject.Parse(await responsePost.Content.ReadAsStringAsync());
                    if (o[AppConstants.RESULT].ToString() != AppConstants.OK)
                    {
                        throw new Exception(AppConstants.ERR_DATA_LAYER);
                    }

                    // Returns the RESULT text, which equals AppConstants.OK at this point.
                    response = o[AppConstants.RESULT].ToString();
                }
                else {
                    // This exception has no inner exception, so it is its own base exception and
                    // matches neither filter condition. It reaches the caller through the general
                    // catch with this message, not ERR_WEB.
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
        /// Obtiene la información de una noticia para el empleado
        /// OUT NewsAction
        /// </summary>
        public async Task<NewsAction> GetNewsInfoEmp(string user, int newsId)
        {
            using HttpClient client = new HttpClient();
            JObject o = null;
            NewsAction newsAction = new NewsAction();
            // Placeholders are replaced by name, so their order in the template does not matter;
            // user E1 and newsId 7 give newsId=7&userId=E1. The user comes from the parameter, not
            // from User.employeeNumber as in GetNews.
            string requestUri = "https://api.employee-portal.example:8443/api/News/GetNewsInfoEmp?newsId={newsId}&userId={userId}"
                .Replace("{userId}", user)
                .Replace("{newsId}", newsId.ToString());
            try
            {
                //Asignar cabecera de autorización
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                o = JObject.Parse(await client.GetStringAsync(requestUri));
                if (o.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK)
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }

                // DATA is mapped as a single NewsAction object rather than a list.
                newsAction = o.GetValue(AppConstants.DATA).ToObject<NewsAction>();
            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return newsAction;
        }
    }
}
