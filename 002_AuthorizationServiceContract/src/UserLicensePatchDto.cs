/*
 * Holds a user license's Status, StatusReason and optional ExpirationDate, with a Concurrency
 * string.
 */
using System;

using EvveTra.Infrastructure.Http.Core;

namespace AuthorizationService.Contract
{
    public class UserLicensePatchDto : IConcurrency
    {
        public LicenseStatus Status { get; set; }

        public string StatusReason { get; set; }

        /// <summary>
        /// Nullable, so it stays null when left unset.
        /// </summary>
        public DateTime? ExpirationDate { get; set; }

        public string Concurrency { get; set; }
    }
}
