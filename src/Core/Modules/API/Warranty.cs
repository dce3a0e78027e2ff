using Newtonsoft.Json;

namespace JalviFen.Core.Modules.API
{
    /// <summary>
    /// One warranty-table record, posted as {"fields": {"Email": ..., "Date": ...}}.
    /// </summary>
    public class Warranty
    {
        [JsonProperty("fields")]
        public Fields Fields { get; set; }
    }

    public class Fields
    {
        public string Email { get; set; }
        public string Date { get; set; }
    }
}
