/*
 * Fetches vehicles from a remote API, either by route, all at once, or one by code. Each method
 * builds its own HttpClient with a bearer token, GETs its endpoint and parses the body as a JSON
 * object. When the result field equals AppConstants.OK, it converts the data field into Vehicle
 * objects. A non-OK result throws with the ERR_DATA_LAYER message, and a lost connection throws
 * with ERR_WEB. The methods share no state, so they can be called in any order.
 */
using WellaTor.Models;
using WellaTor.MarkupExtensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;

namespace WellaTor.Services
{
    class VehicleService
    {
        //Obtengo el listado de vehiculos por ruta
        public async Task<List<Vehicle>> GetVehicules(long routeId)
        {
            // The id is appended as decimal text, so a routeId of 15 requests the
            // GetVehiclesInRoute/15 path.
            string url = "https://api.example:8443/api/Vehicle/GetVehiclesInRoute/" + routeId;

            using HttpClient client = new HttpClient();
            // The token is read at call time, so each request carries whatever value it holds
            // then; the client and its header are disposed when the method ends.
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", User.securityToken);
            
            JObject jsonObj = null;

            // Stays empty, and is returned empty, when the data field has no children.
            List<Vehicle> vehicles = new List<Vehicle>();

            try
            {
                string resultService = await client.GetStringAsync(url);

                jsonObj = JObject.Parse(resultService);

                // A missing result key makes GetValue return null, so ToString throws a
                // NullReferenceException that leaves through the general catch.
                if (jsonObj.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    // Each child token of the data field becomes one Vehicle; a child that can't
                    // be converted throws and aborts the whole list.
                    foreach (var item in jsonObj[AppConstants.DATA].Children().ToList())
                    {
                        vehicles.Add(item.ToObject<Vehicle>());
                    }
                }
                else
                {
                    // This exception is neither a WebException nor socket-based, so the general
                    // catch below rethrows it with its ERR_DATA_LAYER message intact.
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }
            }
            catch (Exception e) when (e is WebException || e.GetBaseException() is System.Net.Sockets.SocketException)
            {
                // Only a lost connection (a WebException or a socket failure) gets the connectivity
                // message; an error status from GetStringAsync goes to the general catch instead.
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return vehicles;
        }

        //Obtengo el listado de vehiculos
        public async Task<List<Vehicle>> GetVehicules()
        {
            using HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", User.securityToken);
            JObject jsonObj = null;

            List<Vehicle> vehicles = new List<Vehicle>();

            try
            {
                // Same flow as the route overload, but the fixed endpoint takes no parameter and
                // returns every vehicle the API lists.
                string resultService = await client.GetStringAsync("https://api.example:8443/api/Vehicle/GetVehicles/");

                jsonObj = JObject.Parse(resultService);

                if (jsonObj.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    foreach (var item in jsonObj[AppConstants.DATA].Children().ToList())
                    {
                        vehicles.Add(item.ToObject<Vehicle>());
                    }
                }
                else
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }
            }
            catch (Exception e) when (e is WebException || e.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return vehicles;
        }

        //Obtengo el vehiculo por código
        public async Task<Vehicle> GetVehicleByCode(string vehicleCode)
        {
            using HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", User.securityToken);
            JObject jsonObj = null;

            Vehicle vehicle = new Vehicle();

            // A null code leaves the parameter empty.
            string url = "https://api.example:8443/api/Vehicle/GetVehicleByCode?vehicleCode={vehicleCode}".Replace("{vehicleCode}", Uri.EscapeDataString(vehicleCode ?? ""));

            try
            {
                // EscapeDataString percent-encodes the code, so a code such as AB 12 is sent as
                // AB%2012.
                string resultService = await client.GetStringAsync(url);

                jsonObj = JObject.Parse(resultService);

                if (jsonObj.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    var resultado = jsonObj[AppConstants.DATA].Children().ToList();
                    // Unlike the list methods, this reads the data field as one object and
                    // converts it directly to a single Vehicle.
                    vehicle = jsonObj[AppConstants.DATA].ToObject<Vehicle>();
                }
                else
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }
            }
            catch (Exception e) when (e is WebException || e.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return vehicle;
        }
    }
}
