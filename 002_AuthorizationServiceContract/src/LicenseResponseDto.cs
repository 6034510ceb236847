using System;

using EvveTra.Infrastructure.Http.Core;

namespace AuthorizationService.Contract
{
    public class LicenseResponseDto : IConcurrency
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Reply token for the licence; send it back in LicensePatchDto.Concurrency.
        /// </summary>
        public string Concurrency { get; set; }
    }
}
