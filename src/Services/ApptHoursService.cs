/*
 * Fetches the appointment hours for one day from the web API and returns them as a list of
 * AppointmentHours models. The query string is filled from the given day, and the request carries
 * the static Models.User.securityToken as a Bearer header. The returned JSON envelope must report
 * a result equal to AppConstants.OK before its data array is read. Socket-level failures are
 * rethrown as ERR_WEB, and a non-OK result is rethrown as ERR_DATA_LAYER.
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

    class ApptHoursService
    {
        public async Task<List<Models.AppointmentHours>> GetHours(Models.AppointmentDay appointmentDay)
        {
            using HttpClient httpClient = new HttpClient();
            List<Models.AppointmentHours> result = new List<Models.AppointmentHours>();

            string _url = "https://ws.employee-portal.example:8443/api/AppointmentHour/Hours?year={year}" +
                                        "&week={week}" +
                                        "&numDay={numDay}";

            try
            {
                // Each placeholder is replaced by the field's ToString text with no URL escaping;
                // for example, week 5 and numDay 3 produce week=5&numDay=3 in the query.
                _url = _url.Replace("{year}", appointmentDay.year.ToString());
                _url = _url.Replace("{week}", appointmentDay.week.ToString());
                _url = _url.Replace("{numDay}", appointmentDay.numDay.ToString());

                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Models.User.securityToken);
                string _result = await httpClient.GetStringAsync(_url);

                var jresult = JObject.Parse(_result);

                if ((jresult.GetValue(AppConstants.RESULT)).ToString() != AppConstants.OK)
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }

                foreach (var item in jresult[AppConstants.DATA].Children().ToList())
                    result.Add(item.ToObject<Models.AppointmentHours>());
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
