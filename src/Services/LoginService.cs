/*
 * Wraps the Login API calls made around sign-in: authentication, password changes, first-login
 * registration, employee and device checks, and fetching the terms text. Each method serializes
 * its input to JSON or builds a query string, and sends it with a new HttpClient and no
 * authorization header. It then reads a JSON envelope whose RESULT field must equal
 * AppConstants.OK; otherwise it throws with either the envelope's DATA text or a fixed
 * AppConstants message. Socket-level network failures are reported as AppConstants.ERR_WEB. Only
 * Authenticate and ChangePassword hash the password, through the private MD5 helper, before
 * sending.
 */
using WellaTor.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace WellaTor.Services
{
    class LoginService
    {
        /// <summary>
        /// Valida usuario al iniciar sesión en el login
        /// IN LoginRequest loginRequest
        /// OUT LoginRequest
        /// </summary>
        public async Task<LoginRequest> Authenticate(LoginRequest loginRequest)
        {
            // Placeholder only: on success it is replaced by the DATA object, and every failure
            // path throws, so this empty instance is never returned.
            var usuario = new LoginRequest();
            using HttpClient client = new HttpClient();
            JObject o = null;

            try
            {
                // The hex MD5 digest replaces the field on the caller's own instance, so after the
                // call that object holds the 32-character hash instead of the typed password.
                loginRequest.userPassword = CalculateMD5Hash(loginRequest.userPassword);
                var json = JsonConvert.SerializeObject(loginRequest);

                var content = new StringContent(json, Encoding.UTF8, "application/json");
                // The HTTP status is not checked. An error reply still reaches the RESULT test if
                // its body is a JSON envelope, while a non-JSON body makes JObject.Parse throw and
                // leaves through the general catch.
                var response = await client.PostAsync("https://api.employee-portal.example:8443/api/Login/Authenticate", content);
                o = JObject.Parse(await response.Content.ReadAsStringAsync());
                // A reply without a RESULT property makes GetValue return null and ToString throw;
                // that exception is rethrown by the general catch, not mapped to ERR_WEB.
                if (o.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK)
                {
                    throw new Exception(o.GetValue(AppConstants.DATA).ToString());
                }

                usuario = o.GetValue(AppConstants.DATA).ToObject<LoginRequest>();
            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                // GetBaseException follows InnerException to the innermost exception, so an
                // HttpRequestException wrapping a SocketException lands here and is replaced by
                // the ERR_WEB message. An HttpRequestException with no socket cause does not match
                // and keeps its own message.
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                // Everything else, including the exceptions thrown above for a non-OK RESULT,
                // reaches the caller with its message unchanged.
                throw ex;
            }
            return usuario;
        }

        /// <summary>
        /// Reinicia la contraseña cuando es el primer inicio de sesión
        /// IN LoginRequest loginRequest
        /// OUT string
        /// </summary>
        public async Task<string> ChangePasswordFirstTime(LoginRequest loginRequest)
        {
            using HttpClient client = new HttpClient();
            string response = "";
            try
            {
                // Unlike Authenticate and ChangePassword, the request is serialized as given, so
                // userPassword is sent without MD5 hashing.
                var json = JsonConvert.SerializeObject(loginRequest);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var responsePost = await client.PostAsync("https://api.employee-portal.example:8443/api/Login/ChangeFirstPassword", content);
                var o = JObject.Parse(await responsePost.Content.ReadAsStringAsync());

                if (o.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    // On success the RESULT text itself is returned, which equals AppConstants.OK,
                    // so callers can compare against that constant.
                    response = o.GetValue(AppConstants.RESULT).ToString();
                }
                else
                {
                    // The server's DATA text is discarded here; every failure reports the fixed
                    // ERR_DATA_LAYER message.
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
            return response;
        }

        /// <summary>
        /// Cambia la contraseña
        /// IN LoginRequest loginRequest
        /// OUT LoginRequest
        /// </summary>
        public async Task<LoginRequest> ChangePassword(LoginRequest loginRequest)
        {
            var usuario = new LoginRequest();
            using HttpClient client = new HttpClient();
            JObject o = null;

            try
            {
                // Same in-place hashing as in Authenticate: the caller's userPassword is
                // overwritten with the hex digest before serialization.
                loginRequest.userPassword = CalculateMD5Hash(loginRequest.userPassword);
                var json = JsonConvert.SerializeObject(loginRequest);

                var content = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await client.PostAsync("https://api.employee-portal.example:8443/api/Login/ChangePws", content);
                o = JObject.Parse(await response.Content.ReadAsStringAsync());
                if (o.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    usuario = o.GetValue(AppConstants.DATA).ToObject<LoginRequest>();
                }
                else
                {
                    throw new Exception(o.GetValue(AppConstants.DATA).ToString());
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
            return usuario;
        }

        /// <summary>
        /// Valida el usuario y codigo de activación
        /// IN LoginRequest loginRequest
        /// OUT string
        /// </summary>
        public async Task<string> ValidateEmployeeData(LoginRequest loginRequest)
        {
            using HttpClient client = new HttpClient();
            JObject o = null;
            string response = "";

            try
            {
                // The request is sent unhashed. Success yields the RESULT text (AppConstants.OK),
                // and failure throws with the server's DATA text.
                var json = JsonConvert.SerializeObject(loginRequest);

                var content = new StringContent(json, Encoding.UTF8, "application/json");
                var responsePost = await client.PostAsync("https://api.employee-portal.example:8443/api/Login/ValidateEmpData", content);
                o = JObject.Parse(await responsePost.Content.ReadAsStringAsync());
                if (o.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    response = o.GetValue(AppConstants.RESULT).ToString();
                }
                else 
                {
                    throw new Exception(o.GetValue(AppConstants.DATA).ToString());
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
        /// Registra que el usuario tiene su contraseña y lo marca que no es primer inicio de sesión
        /// IN LoginRequest loginRequest
        /// OUT string
        /// </summary>
        public async Task<string> SetUserFirstTime(LoginRequest loginRequest)
        {
            using HttpClient client = new HttpClient();
            JObject o = null;
            string response = "";

            try
            {
                var json = JsonConvert.SerializeObject(loginRequest);

                var content = new StringContent(json, Encoding.UTF8, "application/json");
                var responsePost = await client.PostAsync("https://api.employee-portal.example:8443/api/Login/RegisterUser", content);
                o = JObject.Parse(await responsePost.Content.ReadAsStringAsync());
                if (o.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)//usuario registrado
                {
                    response = o.GetValue(AppConstants.RESULT).ToString();
                }
                else
                {
                    throw new Exception(o.GetValue(AppConstants.DATA).ToString());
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
        /// Obtiene terminos y condiciones
        /// OUT string
        /// </summary>
        public async Task<string> TermsConditions()
        {
            string jsonResponse = "";
            using HttpClient client = new HttpClient();
            string requestUri = "https://api.employee-portal.example:8443/api/Login/TermAndConditions?type={type}";

            // The placeholder is filled by plain string replacement without URL encoding, so
            // AppConstants.TERMS_CONDITIONS must already be valid inside a query string.
            requestUri = requestUri.Replace("{type}", AppConstants.TERMS_CONDITIONS);
            try
            {
                // GetStringAsync throws HttpRequestException for a non-success status; without a
                // socket cause, that exception is rethrown as is rather than mapped to ERR_WEB.
                jsonResponse = await client.GetStringAsync(requestUri);
                var jsonDeserialized = JObject.Parse(jsonResponse);
                if (jsonDeserialized.GetValue(AppConstants.RESULT).ToString() != AppConstants.OK)
                {
                    throw new Exception(AppConstants.ERR_DATA_LAYER);
                }
                // jsonResponse first held the raw body and now holds only DATA. A string token
                // yields its text unquoted, while an object or array yields its JSON text.
                jsonResponse = jsonDeserialized.GetValue(AppConstants.DATA).ToString();

            }
            catch (Exception ex) when (ex is WebException || ex.GetBaseException() is System.Net.Sockets.SocketException)
            {
                throw new Exception(AppConstants.ERR_WEB);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return jsonResponse;
        }


        /// <summary>
        /// Obtiene activacion del dispositivo
        /// OUT Response Code
        /// </summary>
        public async Task<string> GetDeviceActivation(LoginRequest loginRequest)
        {
            using HttpClient client = new HttpClient();
            JObject o = null;
            string response = "";

            try
            {
                var json = JsonConvert.SerializeObject(loginRequest);

                var content = new StringContent(json, Encoding.UTF8, "application/json");
                var responsePost = await client.PostAsync("https://api.employee-portal.example:8443/api/Login/DeviceActivation", content);
                o = JObject.Parse(await responsePost.Content.ReadAsStringAsync());
                if (o.GetValue(AppConstants.RESULT).ToString() == AppConstants.OK)
                {
                    // Unlike the other string-returning methods here, this returns the DATA text
                    // rather than RESULT, so the caller receives the server's activation payload.
                    response = o.GetValue(AppConstants.DATA).ToString();
                }
                else
                {
                    throw new Exception(o.GetValue(AppConstants.DATA).ToString());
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
        /// Calcula el MD5 para la contraseña
        /// </summary>
        private string CalculateMD5Hash(string input)
        {
            // step 1, calculate MD5 hash from input
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            // Characters outside ASCII are encoded as '?' before hashing. A null input throws
            // ArgumentNullException, which the calling method's general catch rethrows.
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // step 2, convert byte array to hex string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // MD5 yields 16 bytes, and "x2" writes each as two lowercase hex digits; for
                // example, byte 10 becomes "0a", giving a 32-character string.
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
