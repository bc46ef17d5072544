/*
 * Sends questionnaire answers to a remote API and returns the server's data payload as text. Each
 * of the three methods serializes its argument to JSON, posts it with a bearer token read from
 * User.securityToken, and parses the reply as a JSON object whose RESULT field decides success. On
 * success the text of DATA is returned; otherwise that text becomes the exception message. The
 * methods share no state, and each builds and disposes its own HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WellaTor.Models;
using System.Net.Http.Headers;

namespace WellaTor.Services
{
    public class AcsQuestionaryService
    {
        /// <summary>
        /// Posts one questionnaire; DATA is returned through ToString, so an object or array in
        /// DATA reaches the caller as its JSON text rather than a typed value.
        /// </summary>
        public async Task<string> PostQuestionary(AcsQuestionary acsQuestionary)
        {
            using HttpClient client = new HttpClient();
            JObject jsonData = null;

            string response = "";

            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(acsQuestionary), Encoding.UTF8, "application/json");
                // The token is read at call time, so User.securityToken must be set before this
                // runs; the header goes on this client only.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                // PostAsync does not throw on an HTTP error status, so the body is read and parsed
                // whatever the status; a non-JSON body makes JObject.Parse throw.
                response = await (await client.PostAsync("https://mobile-api.example:8443/api/AcsQuestionary/PostQuestionary", content)).Content.ReadAsStringAsync();
                jsonData = JObject.Parse(response);

                // A reply without RESULT or DATA makes GetValue return null and ToString throw a
                // NullReferenceException, which goes to the general handler; the comparison with
                // OK is exact and case-sensitive.
                if (jsonData.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    response = jsonData.GetValue(AppConstants.DATA).ToString();
                }
                else
                    throw new Exception(jsonData.GetValue(AppConstants.DATA).ToString());
            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                // Only a lost connection (a WebException or a socket failure) is translated into the
                // connectivity message. Other exceptions, including JSON parse errors on a non-JSON
                // body, pass through the general handler below.
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                // Server-reported errors and parse errors reach the caller with their original
                // type and message.
                throw ex;
            }

            return response;
        }

        /// <summary>
        /// Follows PostQuestionary but sends the whole list as one JSON array to the by-type
        /// endpoint; an empty list is sent as [] and the server decides the result.
        /// </summary>
        public async Task<string> PostQuestionaryBytype(List<AcsQuestionary> acsQuestionary)
        {
            using HttpClient client = new HttpClient();
            JObject jsonData = null;

            string response = "";
            string url = "https://mobile-api.example:8443/api/AcsQuestionary/PostQuestionaryByType";

            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(acsQuestionary), Encoding.UTF8, "application/json");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                response = await (await client.PostAsync(url, content)).Content.ReadAsStringAsync();
                jsonData = JObject.Parse(response);

                if (jsonData.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    response = jsonData.GetValue(AppConstants.DATA).ToString();
                }
                else
                    throw new Exception(jsonData.GetValue(AppConstants.DATA).ToString());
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
        /// Matches PostQuestionaryBytype step for step and differs only in the endpoint it posts
        /// to.
        /// </summary>
        public async Task<string> PostQuestionaryBytypeTwo(List<AcsQuestionary> acsQuestionary)
        {
            using HttpClient client = new HttpClient();
            JObject jsonData = null;

            string response = "";
            string url = "https://mobile-api.example:8443/api/AcsQuestionary/PostQuestionaryByTypeTwo";

            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(acsQuestionary), Encoding.UTF8, "application/json");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);
                response = await (await client.PostAsync(url, content)).Content.ReadAsStringAsync();
                jsonData = JObject.Parse(response);

                if (jsonData.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    response = jsonData.GetValue(AppConstants.DATA).ToString();
                }
                else
                    throw new Exception(jsonData.GetValue(AppConstants.DATA).ToString());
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
