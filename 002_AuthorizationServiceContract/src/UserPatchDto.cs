/*
 * Groups three user shapes: first and last name with a Concurrency string, an old and new password
 * pair, and a new email, password and optional organization.
 */
using System;

using EvveTra.Infrastructure.Http.Core;

namespace AuthorizationService.Contract
{
    public class UserPatchDto : IConcurrency
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Concurrency { get; set; }
    }

    /// <summary>
    /// Carries both passwords but no Concurrency string, unlike UserPatchDto.
    /// </summary>
    public class ChangePasswordDto
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }

    public class SetUserDto
    {
        public string NewEmail { get; set; }
        public string NewPassword { get; set; }
        /// <summary>
        /// Nullable, so the organization can be null.
        /// </summary>
        public Guid? OrganizationId { get; set; }
    }
}
