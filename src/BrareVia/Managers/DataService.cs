/*
 * Sends an HTTP GET to the given address and parses the response body as JSON into a JContainer,
 * the Json.NET base type for objects and arrays.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BrareVia
{
    public class DataService
    {
        public async static Task<JContainer> GetDataFromService(string queryString)
        {
            HttpClient client = new HttpClient();
            var response = await client.GetAsync(queryString);

            JContainer data = null;

            if (response != null)
                data = (JContainer)JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);

            return data;
        }
    }
}
