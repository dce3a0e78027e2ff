namespace JalviFen.Core.Modules.API
{
    /// <summary>
    /// One mailing-list sign-up: the address and where it came from.
    /// </summary>
    public class KlaviyoProfile
    {
        public string Email { get; set; }
        public string Source { get; set; }
    }
}
