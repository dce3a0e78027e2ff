using System;
using System.Net;
using BackendLib.Models;
using Newtonsoft.Json;

namespace BackendLib.Services
{
    /// <summary>
    /// The app's client of the firmware service at JALVIFEN_SERVERS (host:port). With no service set,
    /// every request fails as an unreachable network does.
    /// </summary>
    public static class FirmwareUrl
    {
        private static string Service(string product) =>
            (Environment.GetEnvironmentVariable("JALVIFEN_SERVERS") is string servers ? "http://" + servers
                : throw new WebException("No firmware service is set", WebExceptionStatus.ConnectFailure)) + "/firmware/" + product;

        /// <summary>Asks the service for the product's newest firmware; throws when it can't be reached or has none.</summary>
        public static FirmwareInfoModel GetFirmwareFromAzure(string product)
        {
            using (var client = new WebClient())
            {
                return JsonConvert.DeserializeObject<FirmwareInfoModel>(client.DownloadString(Service(product)));
            }
        }

        /// <summary>Reports the product's update as finished. A report that can't be delivered is dropped.</summary>
        public static void UpdateComplete(string product)
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.UploadString(Service(product) + "/complete", "");
                }
            }
            catch (WebException)
            {
            }
        }
    }
}
