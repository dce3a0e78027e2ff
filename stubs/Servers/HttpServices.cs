// Stand-in for the HTTP services: the email list service's profile-subscription endpoint, the warranty
// table's record endpoint and the firmware service (firmware info, image download, update reports).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace JalviFen.Servers
{
    public sealed partial class StandIns
    {
        // Data packets go in one BLE write of 20 bytes with the command byte and the 2-byte index.
        private const int PacketSize = 16;

        private async Task ServeHttp()
        {
            while (_http.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _http.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/').Split('/');
            var body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            (int status, byte[] reply, string type) answer;
            try
            {
                answer = (request.HttpMethod, path) switch
                {
                    ("POST", ["api", "profile-subscription-bulk-create-jobs"]) => Subscribe(request, body),
                    ("POST", ["v0", _, var table]) => CreateRecord(request, table, body),
                    ("GET", ["firmware", var product]) => FirmwareInfo(product),
                    ("GET", ["firmware", var product, var file]) => FirmwareImage(product, file),
                    ("POST", ["firmware", var product, "complete"]) => FirmwareComplete(product),
                    _ => Json(404, new { errors = new[] { new { status = 404, detail = "No such endpoint" } } })
                };
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException)
            {
                answer = Json(400, new { errors = new[] { new { status = 400, detail = "Unreadable request: " + e.Message } } });
            }
            var response = context.Response;
            response.StatusCode = answer.status;
            response.ContentType = answer.type;
            response.OutputStream.Write(answer.reply);
            response.Close();
        }

        private static (int, byte[], string) Json(int status, object value) =>
            (status, JsonSerializer.SerializeToUtf8Bytes(value), "application/json");

        private static (int, byte[], string) ApiError(int status, string detail) =>
            Json(status, new { errors = new[] { new { status, code = "invalid", detail } } });

        /// <summary>JSON:API bulk subscription job: each profile's email joins the list named in relationships.</summary>
        private (int, byte[], string) Subscribe(HttpListenerRequest request, string body)
        {
            if (request.Headers["revision"] == null) return ApiError(400, "Missing revision header");
            // Any key after the scheme prefix passes; the key itself is never checked, while the
            // real service rejects a key it does not know.
            if (request.Headers["Authorization"]?.StartsWith("Klaviyo-API-Key ") != true) return ApiError(401, "Missing API key");
            var data = JsonNode.Parse(body)?["data"];
            if ((string)data?["type"] != "profile-subscription-bulk-create-job") return ApiError(400, "data.type must be profile-subscription-bulk-create-job");
            var list = (string)data["relationships"]?["list"]?["data"]?["id"];
            if (list == null) return ApiError(400, "relationships.list.data.id is required");
            var profiles = data["attributes"]?["profiles"]?["data"]?.AsArray();
            if (profiles == null || profiles.Count == 0) return ApiError(400, "attributes.profiles.data is required");
            var emails = profiles.Select(p => (string)p?["attributes"]?["email"]).ToList();
            if (profiles.Any(p => (string)p?["type"] != "profile") || emails.Any(e => string.IsNullOrWhiteSpace(e) || !e.Contains('@')))
            {
                return ApiError(400, "Each profile needs type profile and a valid email");
            }
            var source = (string)data["attributes"]["source"];
            Update<Subscription>("subscriptions.json", kept =>
            {
                kept.RemoveAll(s => s.List == list && emails.Contains(s.Email, StringComparer.OrdinalIgnoreCase));
                kept.AddRange(emails.Select(e => new Subscription(list, e, source)));
                return null;
            });
            return (202, Array.Empty<byte>(), "application/json");
        }

        /// <summary>Table record creation: {"fields":{...}} is kept with an id and answered back.</summary>
        private (int, byte[], string) CreateRecord(HttpListenerRequest request, string table, string body)
        {
            // Any bearer token passes here, and the base id in the path is ignored, so records
            // sent under one table name from every base end up in one file.
            if (request.Headers["Authorization"]?.StartsWith("Bearer ") != true)
            {
                return Json(401, new { error = new { type = "AUTHENTICATION_REQUIRED", message = "Bearer token required" } });
            }
            if (JsonNode.Parse(body)?["fields"] is not JsonObject fields)
            {
                return Json(422, new { error = new { type = "INVALID_REQUEST_UNKNOWN", message = "Body needs a fields object" } });
            }
            // Field values that are not JSON strings are kept and echoed back as their JSON text,
            // so 42 comes back as the string "42", where the table service returns typed values;
            // any field name is accepted, where the service rejects names the table does not have.
            var values = fields.ToDictionary(f => f.Key, f => f.Value is JsonValue v && v.TryGetValue<string>(out var s) ? s : f.Value?.ToJsonString());
            var record = Update<TableRecord>(table + ".json", kept =>
            {
                // Ids are sequential, rec00000000000001 for the first record in a table, rather
                // than the service's random ids.
                kept.Add(new TableRecord("rec" + (kept.Count + 1).ToString("D14"), DateTime.UtcNow, values));
                return kept[^1];
            });
            return Json(200, new { id = record.Id, createdTime = record.CreatedTime, fields = record.Fields });
        }

        /// <summary>The newest image in firmware/product; the file's name is its version.</summary>
        private FileInfo Latest(string product)
        {
            var dir = new DirectoryInfo(Path.Combine(FirmwareFolder, product));
            return product.All(char.IsLetterOrDigit) && dir.Exists
                ? dir.GetFiles("*.bin").OrderBy(f => f.Name.Length).ThenBy(f => f.Name, StringComparer.Ordinal).LastOrDefault()
                : null;
        }

        private (int, byte[], string) FirmwareInfo(string product)
        {
            var image = Latest(product);
            if (image == null) return ApiError(404, "No firmware for " + product);
            return Json(200, new
            {
                SasUrl = $"http://{Address}/firmware/{product}/{image.Name}",
                CurrentVersion = Path.GetFileNameWithoutExtension(image.Name),
                PacketSize
            });
        }

        private (int, byte[], string) FirmwareImage(string product, string file)
        {
            var image = Latest(product)?.Directory.GetFiles("*.bin").FirstOrDefault(f => f.Name == file);
            return image == null ? ApiError(404, "No such image") : (200, File.ReadAllBytes(image.FullName), "application/octet-stream");
        }

        private (int, byte[], string) FirmwareComplete(string product)
        {
            if (Latest(product) == null) return ApiError(404, "No firmware for " + product);
            Update<FirmwareReport>("firmware-reports.json", kept =>
            {
                kept.Add(new FirmwareReport(product, DateTime.UtcNow));
                return null;
            });
            return (204, Array.Empty<byte>(), "application/json");
        }
    }
}
