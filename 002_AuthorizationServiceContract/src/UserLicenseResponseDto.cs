/*
 * Declares LicenseStatus and a DTO for a user's license: both ids, status and reason, timestamps,
 * optional expiry and a Concurrency string.
 */
using System;

using EvveTra.Infrastructure.Http.Core;

namespace AuthorizationService.Contract
{
    /// <summary>
    /// Values are implicit: Requested is 0, Approved 1, Rejected 2.
    /// </summary>
    public enum LicenseStatus
    {
        Requested,
        Approved,
        Rejected
    }

    public class UserLicenseResponseDto : IConcurrency
    {
        public Guid LicenseId { get; set; }

        public Guid UserId { get; set; }

        public LicenseStatus Status { get; set; }

        public string StatusReason { get; set; }

        /// <summary>
        /// Non-nullable, so unset dates hold DateTime.MinValue, unlike the nullable ExpirationDate.
        /// </summary>
        public DateTime CreatedDate { get; set; }

        public DateTime UpdatedDate { get; set; }

        public DateTime? ExpirationDate { get; set; }

        public string Concurrency { get; set; }
    }
}
