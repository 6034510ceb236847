/*
 * Holds the signed-in user's identity, tokens, licence and offline state. IsAuthorized is true for
 * offline authorisation or a non-empty token. HasValidLicense is false while LicenseInfo is null.
 */
using System;
using System.Security.Principal;
using EvveTra.Studio.Models;

namespace EvveTra.Studio.Contexts
{
    public class UserContext : IUserContext
    {
        public string Name { get; set; }
        public string Token { get; set; }
        public string RefreshToken { get; set; }
        public IPrincipal Principal { get; set; }
        public Guid Id { get; set; }
        public bool IsAuthorized => IsAuthorizedOffline || !string.IsNullOrEmpty(Token);
        public LicenceInfo LicenseInfo { get; set; }
        public bool HasValidLicense => LicenseInfo is { HasValidLicense: true };
        public int RemainingOfflineUsages { get; set; }
        public bool IsAuthorizedOffline { get; set; }
        /// <summary>
        /// Returns every stored field to its default. As a result, IsAuthorized and HasValidLicense
        /// both become false.
        /// </summary>
        public void ResetUserContext()
        {
            Id = Guid.Empty;
            Name = null;
            Token = null;
            RefreshToken = null;
            Principal = null;
            LicenseInfo = null;
            IsAuthorizedOffline = false;
            RemainingOfflineUsages = 0;
        }
    }
}
