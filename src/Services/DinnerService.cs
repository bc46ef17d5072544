/*
 * Fetches dinner data from the employee API: the dinner list, serving times for one dinner, an
 * employee's menu on a date, and the dish types. Each method creates its own HttpClient and sends
 * User.securityToken as a bearer token. It parses the reply as a JSON envelope, requires its
 * result field to equal AppConstants.OK, and maps the data children into a new list. Network
 * failures come out as an exception carrying AppConstants.ERR_WEB, and an envelope that is not OK
 * as one carrying AppConstants.ERR_DATA_LAYER.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using WellaTor.Models;
using System.Threading.Tasks;
using System.Net;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Net.Http;

namespace WellaTor.Services
{
    class DinnerService
    {
        /// <summary>
        /// Returns each data element as a Dinner in response order; an empty data array yields an
        /// empty list, not null.
        /// </summary>
        public async Task<List<Dinner>> GetDinner()
        {
            using HttpClient client = new HttpClient();
            List<Dinner> listDinner = new List<Dinner>();
            try
            {
                // The token is read from the static User class at call time, so it must already be
                // set before the request goes out.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                JObject objectGlobal = JObject.Parse(await client.GetStringAsync("https://employee-api.example:8443/api/Dinner/GetDinner/"));

                // A body without the result key makes GetValue return null, so ToString throws;
                // the general catch then rethrows that exception.
                if (objectGlobal.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK)
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }

                // ToList fixes the set of children before the loop, and ToObject maps each element
                // by property name onto the Dinner model.
                foreach (JToken token in objectGlobal[AppConstants.DATA].Children().ToList())
                {
                    listDinner.Add(token.ToObject<Dinner>());
                }

            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                // HttpClient reports a lost connection as HttpRequestException over a socket failure;
                // both that and a WebException get this message.
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return listDinner;
        }

        public async Task<List<string>> GetHoraries(string dinner)
        {
            using HttpClient client = new HttpClient();
            List<string> listStr = new List<string>();
            // The name is percent-escaped, so "Main hall" is sent as dinner=Main%20hall. This line
            // runs outside the try, so a null name throws ArgumentNullException directly rather
            // than through the catches.
            string url = "https://employee-api.example:8443/api/Dinner/GetHorary?dinner={dinner}".Replace("{dinner}", Uri.EscapeDataString(dinner));
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                JObject objectGlobal = JObject.Parse(await client.GetStringAsync(url));

                if (objectGlobal.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK)
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }

                foreach (JToken token in objectGlobal[AppConstants.DATA].Children().ToList())
                {
                    listStr.Add(token.ToObject<string>());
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
            return listStr;
        }

        public async Task<List<Dinner>> GetDinnerByDate(string employeeNum, string date)
        {
            using HttpClient client = new HttpClient();
            List<Dinner> listDinner = new List<Dinner>();
            string url = "https://employee-api.example:8443/api/Dinner/GetMenuByDate?employeeNum={employeeNum}&date={date}";
            try
            {

                // Both values are inserted without escaping and must already be URL-safe; for
                // employeeNum "123" the query reads employeeNum=123. A null argument makes Replace
                // remove its placeholder, leaving that parameter empty.
                url = url.Replace("{date}", date).Replace("{employeeNum}", employeeNum);

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                JObject objectGlobal = JObject.Parse(await client.GetStringAsync(url));

                if (objectGlobal.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK)
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }

                foreach (JToken token in objectGlobal[AppConstants.DATA].Children().ToList())
                {
                    listDinner.Add(token.ToObject<Dinner>());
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
            return listDinner;
        }

        public async Task<List<Dinner>> GetDishType()
        {
            using HttpClient client = new HttpClient();
            List<Dinner> dishTypes = new List<Dinner>();

            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                JObject objectGlobal = JObject.Parse(await client.GetStringAsync("https://employee-api.example:8443/api/Dinner/GetDishType/"));

                if (objectGlobal.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK)
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }
                
                foreach (JToken token in objectGlobal[AppConstants.DATA].Children().ToList())
                {
                    // Dish types arrive as plain values, so each is wrapped in a Dinner with only
                    // dishType set; a string element gives its text without quotes.
                    dishTypes.Add(new Dinner { dishType = token.ToString() });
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
            return dishTypes;
        }

    }
}
