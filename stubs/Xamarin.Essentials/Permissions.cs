// Stand-in for Xamarin.Essentials' Permissions (Microphone only, as the app asks for it): the phone asks
// the user, Allow or Deny, and the answer is kept in DataFolder/permissions.json like the platform keeps it.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    public static class Permissions
    {
        static readonly KeptValues answers = new KeptValues("permissions.json");

        public abstract class BasePermission
        {
            /// <summary>
            /// The question the platform puts to the user.
            /// </summary>
            internal abstract string Question { get; }

            string Key => GetType().Name;

            public virtual Task<PermissionStatus> CheckStatusAsync()
            {
                return Task.FromResult(answers.TryGet(Key, out var answer)
                    ? (PermissionStatus)Enum.Parse(typeof(PermissionStatus), answer)
                    : PermissionStatus.Unknown);
            }

            /// <summary>
            /// On Android the reason is shown after the user has once said no.
            /// </summary>
            public virtual bool ShouldShowRationale()
            {
                return CheckStatusAsync().Result == PermissionStatus.Denied;
            }

            public virtual async Task<PermissionStatus> RequestAsync()
            {
                var status = await CheckStatusAsync();
                if (status == PermissionStatus.Granted)
                {
                    return status;
                }
                status = await PhoneBridge.Ask(Question, new[] { "Allow", "Deny" }) == 0 ? PermissionStatus.Granted : PermissionStatus.Denied;
                answers.Set(Key, status.ToString());
                return status;
            }
        }

        public class Microphone : BasePermission
        {
            internal override string Question => "Allow the app to record audio?";
        }
    }
}
