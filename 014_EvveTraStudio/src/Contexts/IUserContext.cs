using System;
using System.Security.Principal;
using EvveTra.Studio.Models;

namespace EvveTra.Studio.Contexts
{
    /// <summary>
    /// The signed-in user of this Studio session (one instance for the whole program).
    /// </summary>
    public interface IUserContext
    {
        string Name { get; set; }
        string Token { get; set; }
        string RefreshToken { get; set; }
        IPrincipal Principal { get; set; }
        Guid Id { get; set; }
        bool IsAuthorized { get; }
        LicenceInfo LicenseInfo { get; set; }
        bool HasValidLicense { get; }
        int RemainingOfflineUsages { get; set; }
        bool IsAuthorizedOffline { get; set; }
        void ResetUserContext();
    }
}
