using System;

using EvveTra.Infrastructure.Http.Core;

namespace AuthorizationService.Contract
{
    public class UserResponseDto : IConcurrency
    {
        public Guid Id { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// Reply token for the user; send it back in UserPatchDto.Concurrency.
        /// </summary>
        public string Concurrency { get; set; }
    }
}
