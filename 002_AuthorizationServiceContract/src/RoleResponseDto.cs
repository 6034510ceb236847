/*
 * Describes a role by its Guid Id, Name and Concurrency string, implementing IConcurrency.
 */
using System;

using EvveTra.Infrastructure.Http.Core;

namespace AuthorizationService.Contract
{
    public class RoleResponseDto : IConcurrency
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Concurrency { get; set; }
    }
}
