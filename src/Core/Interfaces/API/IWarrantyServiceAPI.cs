using System.Threading.Tasks;
using JalviFen.Core.Modules.API;

namespace JalviFen.Core.Interfaces.API
{
    /// <summary>
    /// Posts a warranty registration (WarrantyServiceAPI).
    /// </summary>
    public interface IWarrantyServiceAPI
    {
        Task<bool> RegistrateWarrantyAsync(Warranty warranty);
    }
}
