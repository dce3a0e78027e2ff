using System.Threading.Tasks;
using Xamarin.Essentials;

namespace JalviFen.Core.Interfaces
{
    /// <summary>
    /// Checks a permission and asks the user for it when needed (PermissionService).
    /// </summary>
    public interface IPermissionService
    {
        Task<PermissionStatus> CheckAndRequestPermission(Permissions.BasePermission permission);
    }
}
