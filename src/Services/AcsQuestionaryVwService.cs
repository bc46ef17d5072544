/*
 * Fetches questionnaire data for the signed-in employee from a remote HTTPS API and returns it as
 * model objects or plain values. Each method builds a request URL, in most cases filled from the
 * static User.employeeNumber, and attaches User.securityToken as a Bearer header on a fresh
 * HttpClient. It then reads the body as a JSON object and accepts it only when its RESULT field
 * equals AppConstants.OK, taking the payload from DATA. A non-OK result becomes an exception
 * carrying AppConstants.ERR_DATA_LAYER, connection failures one carrying AppConstants.ERR_WEB, and
 * anything else is rethrown.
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
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WellaTor.Services
{
    public class AcsQuestionaryVwService
    {

        /// <summary>
        /// Returns the standard questionnaire entries for the given date. The date string goes into
        /// the query exactly as given, so its format must be one the service accepts; each DATA
        /// element becomes an AcsQuestionaryVw that then has Assign called on it.
        /// </summary>
        public async Task<List<AcsQuestionaryVw>> GetStandardQuestionary(string date)
        {
            using HttpClient httpClient = new HttpClient();
            JObject jresult = null;
            List<AcsQuestionaryVw> listQuestionaries = new List<AcsQuestionaryVw>();

            // String.Replace swaps each placeholder for its value; a null employee number just
            // removes the placeholder and leaves an empty parameter.
            String request = "https://ws.example:8443/api/AcsQuestionaryVw/GetQuestionary?employeeNum={employeeNum}&date={date}"
                .Replace("{employeeNum}", User.employeeNumber)
                .Replace("{date}", date);

            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                // A non-success status code makes GetStringAsync throw, so the body is parsed only
                // for successful responses.
                jresult = JObject.Parse(await httpClient.GetStringAsync(request));

                // GetValue returns null when RESULT is absent, so such a body fails with a
                // NullReferenceException that is rethrown, not reported as ERR_DATA_LAYER. The
                // ERR_DATA_LAYER exception thrown here is caught by the general catch below and
                // rethrown unchanged, since it is neither a WebException nor caused by a socket
                // failure.
                if (jresult.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    // DATA is expected to be an array; Children enumerates its elements and each
                    // maps to one model, so an empty array yields an empty list.
                    foreach(var item in jresult[AppConstants.DATA].Children().ToList())
                        listQuestionaries.Add(item.ToObject<AcsQuestionaryVw>());
                }
                else
                    throw new Exception(AppConstants.ERR_DATA_LAYER);

                
            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                // Connection failures (a WebException or a socket failure) reach the caller as this readable
                // message instead of the low-level exception.
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {

                throw ex;
            }

            // Assign runs only after the whole list is built and outside the try, so an exception
            // from it is not converted to ERR_WEB.
            foreach (var item in listQuestionaries)
                item.Assign();

            return listQuestionaries;
        }

        /// <summary>
        /// Same flow as GetStandardQuestionary but without a date, returning the employee's
        /// vacation questionnaire entries, each passed through Assign before return.
        /// </summary>
        public async Task<List<AcsQuestionaryVw>> GetQuestionaryVacation()
        {
            using HttpClient httpClient = new HttpClient();
            JObject jresult = null;
            List<AcsQuestionaryVw> listQuestionaries = new List<AcsQuestionaryVw>();

            String request = "https://ws.example:8443/api/AcsQuestionaryVw/GetQuestionaryVacation?employeeNum={employeeNum}"
                .Replace("{employeeNum}", User.employeeNumber);

            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                jresult = JObject.Parse(await httpClient.GetStringAsync(request));

                if (jresult.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    foreach (var item in jresult[AppConstants.DATA].Children().ToList())
                        listQuestionaries.Add(item.ToObject<AcsQuestionaryVw>());
                }
                else
                    throw new Exception(AppConstants.ERR_DATA_LAYER);


            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {

                throw ex;
            }

            foreach (var item in listQuestionaries)
                item.Assign();

            return listQuestionaries;

        }

        /// <summary>
        /// Returns the integer carried in DATA. int.Parse works on its string form, so a DATA of 1
        /// gives 1 and a non-numeric value throws a FormatException, which is rethrown. The initial
        /// 0 is never returned, because every other outcome throws.
        /// </summary>
        public async Task<int> GetUsrHasQuestionary()
        {
            using HttpClient httpClient = new HttpClient();
            JObject jresult = null;
            int response = 0;

            String request = "https://ws.example:8443/api/AcsQuestionaryVw/GetUsrHasQuestionary?employeeNum={employeeNum}"
                .Replace("{employeeNum}", User.employeeNumber);

            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                jresult = JObject.Parse(await httpClient.GetStringAsync(request));

                if (jresult.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    response = int.Parse(jresult[AppConstants.DATA].ToString());
                }
                else
                    throw new Exception(AppConstants.ERR_DATA_LAYER);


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
        /// Takes no employee number, so only the token identifies the caller. DATA must be a single
        /// object that maps onto Parameter, and it replaces the empty instance created here.
        /// </summary>
        public async Task<Parameter> GetInitialMessage()
        {
            using HttpClient httpClient = new HttpClient();
            JObject jresult = null;
            Models.Parameter response = new Parameter();

            String request = "https://ws.example:8443/api/AcsQuestionaryVw/GetMessageIni";

            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                jresult = JObject.Parse(await httpClient.GetStringAsync(request));

                if (jresult.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    response = jresult[AppConstants.DATA].ToObject<Parameter>();
                }
                else
                    throw new Exception(AppConstants.ERR_DATA_LAYER);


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
        /// Follows GetUsrHasQuestionary against a different endpoint, converting DATA with
        /// ToObject&lt;int&gt; instead of parsing its text.
        /// </summary>
        public async Task<int> CheckIfQuestionaryHasBeenAprobed()
        {
            using HttpClient httpClient = new HttpClient();
            JObject jresult = null;
            int response = 0;

            String request = "https://ws.example:8443/api/AcsQuestionaryVw/GetUsrHasQuestionaryByRhConf?employeeNum={employeeNum}"
                .Replace("{employeeNum}", User.employeeNumber);

            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                jresult = JObject.Parse(await httpClient.GetStringAsync(request));

                if (jresult.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    response = jresult[AppConstants.DATA].ToObject<int>();
                }
                else
                    throw new Exception(AppConstants.ERR_DATA_LAYER);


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
