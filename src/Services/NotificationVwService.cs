/*
 * Fetches the signed-in employee's notifications, marks one as read and counts the unread ones
 * over HTTPS. Each call builds its own HttpClient and sends User.securityToken as a bearer token.
 * Each reply is a JSON envelope, and its DATA field is used only after its RESULT field equals
 * AppConstants.OK; otherwise ERR_DATA_LAYER is thrown. GetUserNotifications also fills display
 * fields on each item: the unread marker, the background colour, the icon flags and a shortened
 * text. Socket-level failures are turned into a generic exception carrying ERR_WEB, and every
 * other exception propagates to the caller.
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
    public class NotificationVwService
    {
        public async Task<List<NotificationVw>> GetUserNotifications()
        {
            using HttpClient httpClient = new HttpClient();
            List<NotificationVw> notificationVws = new List<NotificationVw>();
            string apiUrl = "https://ws.employee-portal.example:8443/api/NotificationVw/GetNotification?employeeNum={employeeNum}";
            // The placeholder is replaced with User.employeeNumber exactly as it is, with no URL
            // encoding, so the number must already be safe to place in a query string.
            apiUrl = apiUrl.Replace("{employeeNum}", User.employeeNumber);
            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                
                // GetStringAsync throws on a non-success status code, so the RESULT check below
                // only sees bodies from successful responses.
                var result = await httpClient.GetStringAsync(apiUrl);
                JObject jsonResult = JObject.Parse(result);

                if (jsonResult.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK) throw new Exception(AppConstants.ERR_DATA_LAYER);

                foreach (var item in ((JArray)jsonResult[AppConstants.DATA]).Children().ToList())
                {
                    NotificationVw notificationVw = item.ToObject<NotificationVw>();
                    // An isReaded of 1 means read. Any other value, including 0, shows the unread
                    // ball and the light-blue background.
                    notificationVw.showBall = notificationVw.isReaded == 1 ? false : true;
                    if (notificationVw.showBall) notificationVw.colorNot = "#f0f8ff";
                    else notificationVw.colorNot = "#FFFFFF";

                    // Only the exact type "PUSH" gets the bell icon. Every other value, including
                    // null, gets the newspaper icon, so this code sets one of the two flags per
                    // item.
                    if (notificationVw.typeOfNot == "PUSH") notificationVw.showBell = true;
                    else notificationVw.showNewsPaper = true;

                    // Descriptions longer than 100 characters are cut to 97 characters plus "...",
                    // so the preview stays at 100. For example, a 150-character text becomes its
                    // first 97 characters and the ellipsis, while a text of exactly 100 characters
                    // is kept whole.
                    if (notificationVw.notificationDesc.Length > 100) notificationVw.textToShow = notificationVw.notificationDesc.Substring(0, 97) + "...";
                    else notificationVw.textToShow = notificationVw.notificationDesc;

                    notificationVws.Add(notificationVw);
                    // The list is sorted again after each add, so the returned list runs from the
                    // highest notificationTrnId down. An empty DATA array returns an empty list.
                    notificationVws = notificationVws.OrderByDescending(x => x.notificationTrnId).ToList();
                }
            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException) { throw new Exception(AppConstants.ERR_WEB); }
            catch (Exception ex) { throw ex; }
            return notificationVws;
        }

        /// <summary>
        /// Posts the notification as JSON and returns the DATA field as text, but only when the
        /// server answers 200 and RESULT is OK.
        /// </summary>
        public async Task<string> PostNotificationRead(NotificationVw notificationVw)
        {
            using HttpClient httpClient = new HttpClient();
            JObject jsonResult = null;
            string data = "";
            string apiUrl = "https://ws.employee-portal.example:8443/api/NotificationVw/PostNotificationRead";
            HttpResponseMessage response;
            try
            {
                string strJSON = JsonConvert.SerializeObject(notificationVw);
                var content = new StringContent(strJSON, Encoding.UTF8, "application/json");

                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                
                response = await httpClient.PostAsync(apiUrl, content);
                // The body is parsed before the status is checked, so a non-JSON body raises a
                // parse exception even on a non-200 response.
                jsonResult = JObject.Parse(await response.Content.ReadAsStringAsync());

                // Any status other than 200, including other 2xx codes, is reported as an
                // HttpRequestException.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    if (jsonResult[AppConstants.RESULT].ToString() != AppConstants.OK) throw new Exception(AppConstants.ERR_DATA_LAYER);
                    else
                        data = jsonResult[AppConstants.DATA].ToString();
                }
                else
                    throw new HttpRequestException("No se pudo conectar");




            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException) { throw new Exception(AppConstants.ERR_WEB); }
            catch (Exception ex) { throw ex; }

            return data;
        }


        /// <summary>
        /// Returns the unread count from DATA, read with int.Parse, so a DATA value that is not a
        /// number reaches the caller as a FormatException.
        /// </summary>
        public async Task<int> GetCountUnread()
        {
            int data = 0;
            using HttpClient httpClient = new HttpClient();
            string apiUrl = "https://ws.employee-portal.example:8443/api/NotificationVw/GetCountUnRead?employeeNum={employeeNum}";
            apiUrl = apiUrl.Replace("{employeeNum}", User.employeeNumber);
            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                
                var result = await httpClient.GetStringAsync(apiUrl);
                JObject jsonResult = JObject.Parse(result);

                if (jsonResult.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK) throw new Exception(AppConstants.ERR_DATA_LAYER);
                else
                    data = int.Parse(jsonResult[AppConstants.DATA].ToString());

            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException) { throw new Exception(AppConstants.ERR_WEB); }
            catch (Exception ex) { throw ex; }
            return data;
        }


    }
}
