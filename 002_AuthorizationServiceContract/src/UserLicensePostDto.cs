/*
 * Names a license by its Guid LicenseId and gives a Status, reason and optional expiry.
 */
using System;


namespace AuthorizationService.Contract
{
    public class UserLicensePostDto
    {
        public Guid LicenseId { get; set; }

        /// <summary>
        /// Left unset, Status holds Requested, the enum's zero value.
        /// </summary>
        public LicenseStatus Status { get; set; }

        public DateTime? ExpirationDate { get; set; }

        public string StatusReason { get; set; }
    }
}
