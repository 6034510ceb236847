/*
 * Pairs an organization's Name with a Concurrency string, implementing IConcurrency.
 */
using EvveTra.Infrastructure.Http.Core;

namespace AuthorizationService.Contract
{
    public class OrganizationPatchDto : IConcurrency
    {
        public string Name { get; set; }
        public string Concurrency { get; set; }
    }
}
