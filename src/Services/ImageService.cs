/*
 * Requests an image resource from the employee API by file name and returns the response body as a
 * raw string, without JSON parsing.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WellaTor.Services
{
    public class ImageService
    {
        public async Task<string> GetImageName(string imageName)
        {

            string response = "";
            using HttpClient client = new HttpClient();
            // The name is concatenated unescaped, and unlike the other services no bearer token is
            // attached.
            string url = "https://employee-api.example:8443/api/ImageServe/GetImageDinner?fileName=" + imageName;
            try
            {
                response = await client.GetStringAsync(url);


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
