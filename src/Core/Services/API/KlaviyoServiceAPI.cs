/*
 * Subscribes one email address to a Klaviyo list for marketing email by posting a bulk
 * subscription job. CreateProfileAsync builds a new RestClient and request on each call, adds the
 * API key and revision headers, and nests the profile's source and email in the job body along
 * with the list relationship. It returns only whether the HTTP call succeeded. If JALVIFEN_SERVERS
 * is set, the same path goes over plain http to that host.
 */
using System.Threading.Tasks;
using JalviFen.Core.Interfaces.API;
using JalviFen.Core.Modules.API;
using RestSharp;

namespace JalviFen.Core.Services.API
{
    public class KlaviyoServiceAPI : IKlaviyoServiceAPI
    {
        private const string API_KEY = "YOUR_KLAVIYO_API_KEY";
        private const string LIST_NAME = "App_Test_Demo";
        private const string LIST_ID = "YOUR_LIST_ID";

        public async Task<bool> CreateProfileAsync(KlaviyoProfile profile)
        {
            var client = new RestClient((System.Environment.GetEnvironmentVariable("JALVIFEN_SERVERS") is string servers ? "http://" + servers : "https://a.klaviyo.com") + "/api/profile-subscription-bulk-create-jobs/");
            var request = new RestRequest();
            request.AddHeader("accept", "application/json");
            // Klaviyo picks the API revision from this header, so the body shape below has to
            // match that revision.
            request.AddHeader("revision", "2023-09-15");
            request.AddHeader("Authorization", $"Klaviyo-API-Key {API_KEY}");

            var body = new
            {
                data = new
                {
                    type = "profile-subscription-bulk-create-job",
                    attributes = new
                    {
                        source = profile.Source,
                        profiles = new
                        {
                            data = new object[]
                            {
                                new
                                {
                                    // The profiles array holds a single entry, so each call
                                    // subscribes exactly one email with MARKETING email consent.
                                    type = "profile",   
                                    attributes = new
                                    {
                                        email = profile.Email,
                                        subscriptions = new
                                        {
                                            email = new[] { "MARKETING" }
                                        }
                                    }
                                }
                            }
                        }
                    },
                    relationships = new
                    {
                        list = new
                        {
                            data = new
                            {
                                type = "list",
                                id = LIST_ID
                            }
                        }
                    }
                }
            };

            request.AddJsonBody(body);
            var response = await client.PostAsync(request);

            // Only the success flag is returned; the response body and any job details are
            // discarded.
            if (response.IsSuccessful)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
