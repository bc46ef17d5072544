/*
 * Downloads the drink list from the employee API with the shared bearer token and returns the data
 * array as Drink objects, with the same envelope check and error mapping as the other services.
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
    class DrinkService
    {
        public async Task<List<Drink>> GetDrinks()
        {
            using HttpClient client = new HttpClient();
            JObject objectGlobal = null;
            List<Drink> listDrinks = new List<Drink>();
            string url = "https://employee-api.example:8443/api/Drinks/GetDrinks";
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.securityToken);

                objectGlobal = JObject.Parse(await client.GetStringAsync(url));

                // Any result other than AppConstants.OK throws ERR_DATA_LAYER, so an empty list
                // comes back only when the data array itself is empty.
                if (objectGlobal.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    foreach (JToken drink in objectGlobal[AppConstants.DATA].Children().ToList())
                    {
                        // An element whose values cannot convert to Drink's property types throws,
                        // and the general catch rethrows it.
                        listDrinks.Add(drink.ToObject<Drink>());
                    }
                }
                else
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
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

            return listDrinks;


        }
    }
}
