/*
 * Wraps three calls to the complaint web API: posting a new complaint, and reading answers either
 * for a user or for one complaint. Each method creates its own HttpClient, which is disposed when
 * the method ends. It sends User.securityToken as a bearer token, read afresh on every call. It
 * expects a JSON object whose RESULT field equals AppConstants.OK and whose DATA field carries the
 * payload. A RESULT other than OK becomes an ERR_DATA_LAYER exception, and socket-level failures
 * become ERR_WEB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    class ServiceComplaintService
    {
        public async Task<string> PostComplaint(ServiceComplaint serviceComplaint)
        {
            using HttpClient client = new HttpClient();

            JObject content = null;

            string RegId = "";

            try
            {
                var jsonString = JsonConvert.SerializeObject(serviceComplaint);

                var httpContent = new StringContent(jsonString, Encoding.UTF8,
                                                        "application/json");

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                var response = await client.PostAsync("https://ws.example:8443/api/ServiceComplaint/PostComplaint/", httpContent);
                // The body is parsed before the status check, so an error response whose body is
                // not a JSON object throws a parse exception here instead of reaching the
                // HttpRequestException below.
                content = JObject.Parse(await response.Content.ReadAsStringAsync());

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    if (content[AppConstants.RESULT].ToString() != AppConstants.OK)
                    {
                        throw new Exception(AppConstants.ERR_DATA_LAYER);
                    }

                    // DATA's text is returned as it is; if DATA is an object or an array, it comes
                    // back as JSON text.
                    RegId = content[AppConstants.DATA].ToString();
                }
                else
                {
                    throw new HttpRequestException("No se pudo conectar");
                }

            }
            catch (Exception e) when (e is WebException || e.GetBaseException() is System.Net.Sockets.SocketException)
            {
                // GetBaseException follows InnerException to the innermost exception, so an
                // HttpRequestException wrapping a SocketException from a failed connection also
                // lands here and becomes ERR_WEB; the HttpRequestException thrown above has no
                // inner exception and goes to the next catch.
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception e)
            {
                // throw e rethrows the same object, including the ERR_DATA_LAYER exception, but
                // restarts its stack trace at this line.
                throw e;
            }

            return RegId;
        }

        public async Task<List<AnswerComplaint>> GetAnswerComplaint(string user)
        {
            using HttpClient client = new HttpClient();

            JObject content = null;

            string URL = "https://ws.example:8443/api/ServiceComplaint/GetAnswerComplaint?user={user}";

            List<AnswerComplaint> answerComplaints = new List<AnswerComplaint>();

            try
            {
                // The user value is inserted without URL encoding; a null user removes the
                // placeholder, leaving a query that ends in ?user=.
                URL = URL.Replace("{user}", user);

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                // GetStringAsync throws HttpRequestException for a non-success status, so only a
                // success body reaches the parse below.
                var response = await client.GetStringAsync(URL);

                content = JObject.Parse(response);

                if (content.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK)
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }

                foreach (var data in content[AppConstants.DATA].Children().ToList())
                {
                    AnswerComplaint am = data.ToObject<AnswerComplaint>();
                    // Prefixes the complaint id to the description; for example, complaintId 12
                    // with "Late" becomes "12.-Late".
                    am.reasonDescription = String.Format("{0}.-{1}", am.complaintId, am.reasonDescription);
                    answerComplaints.Add(am);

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
            return answerComplaints;
        }

        public async Task<List<AnswerComplaint>> GetAnswerDetails(int complaintId)
        {
            using HttpClient client = new HttpClient();

            JObject content = null;

            string URL = "https://ws.example:8443/api/ServiceComplaint/GetAnswerDetails?complaintId={complaintId}";

            List<AnswerComplaint> complaintDetails = new List<AnswerComplaint>();

            try
            {
                URL = URL.Replace("{complaintId}", complaintId + "");

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                var response = await client.GetStringAsync(URL);

                content = JObject.Parse(response);

                if (content.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK)
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }

                foreach (JToken answer in content[AppConstants.DATA].Children().ToList())
                {
                    complaintDetails.Add(answer.ToObject<AnswerComplaint>());
                }
            }
            catch (Exception e) when (e is WebException || e.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception e)
            {
                // Unlike the other methods, this one replaces every non-network exception with a
                // plain Exception carrying the same message, so callers lose the original type and
                // inner exception.
                throw new Exception(e.Message);
            }

            return complaintDetails;
        }
    }
}
