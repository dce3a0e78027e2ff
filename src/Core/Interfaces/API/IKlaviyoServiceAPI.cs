using System.Threading.Tasks;
using JalviFen.Core.Modules.API;

namespace JalviFen.Core.Interfaces.API
{
    /// <summary>
    /// Subscribes an email profile to the mailing list (KlaviyoServiceAPI).
    /// </summary>
    public interface IKlaviyoServiceAPI
    {
        Task<bool> CreateProfileAsync(KlaviyoProfile profile);
    }
}
