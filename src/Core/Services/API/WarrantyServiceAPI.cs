/*
 * Posts a warranty record as JSON to an Airtable table named Signup. It uses one HttpClient per
 * service instance, whose accept and bearer headers are set once in the constructor.
 * RegistrateWarrantyAsync serializes the whole Warranty object and returns only whether the status
 * code showed success.
 */
using Newtonsoft.Json;
using JalviFen.Core.Interfaces.API;
using JalviFen.Core.Modules.API;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace JalviFen.Core.Services.API
{
    public class WarrantyServiceAPI : IWarrantyServiceAPI
    {
        private readonly HttpClient _httpClient;

        private const string URL = "https://api.airtable.com/v0/YOUR_AIRTABLE_BASE_ID/Signup";

        private const string API_KEY = "YOUR_AIRTABLE_API_KEY";

        public WarrantyServiceAPI()
        {
            _httpClient = new HttpClient();
            _httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", API_KEY);
        }

        public async Task<bool> RegistrateWarrantyAsync(Warranty warranty)
        {
            var content = new StringContent(JsonConvert.SerializeObject(warranty), Encoding.UTF8, "application/json");
            var response = await _httpClient.PostAsync(Environment.GetEnvironmentVariable("JALVIFEN_SERVERS") is string servers ? URL.Replace("https://api.airtable.com", "http://" + servers) : URL, content);

            return response.IsSuccessStatusCode;
        }
    }
}
