/*
 * Fetches the list of shifts from the web API with the shared bearer token, checks that RESULT
 * equals AppConstants.OK, and deserializes each DATA element into a Shift. Non-success status
 * codes surface from GetStringAsync, socket failures become ERR_WEB, and a bad RESULT becomes
 * ERR_DATA_LAYER.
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


namespace WellaTor.Services
{
    class ShiftService
    {
        public async Task<List<Shift>> GetListOfShift()
        {
            using HttpClient client = new HttpClient();

            List<Shift> shifts = new List<Shift>();
            string URL = "https://ws.example:8443/api/Shift/GetListShift/";

            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                var response = await client.GetStringAsync(URL);
                var content = JObject.Parse(response);

                if (content.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK)
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }

                // Each child of DATA becomes one Shift in response order, and an empty DATA array
                // yields an empty list.
                foreach (var data in content[AppConstants.DATA].Children().ToList())
                {
                    shifts.Add(data.ToObject<Shift>());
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

            return shifts;
        }
    }
}
