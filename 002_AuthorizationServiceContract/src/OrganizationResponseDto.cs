using System;

using EvveTra.Infrastructure.Http.Core;

namespace AuthorizationService.Contract
{
    public class OrganizationResponseDto : IConcurrency
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Reply token for the organisation; send it back in OrganizationPatchDto.Concurrency.
        /// </summary>
        public string Concurrency { get; set; }
    }
}
