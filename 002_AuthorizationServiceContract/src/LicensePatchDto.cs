/*
 * Holds a license's Name and Description together with a Concurrency string, implementing
 * IConcurrency.
 */
using EvveTra.Infrastructure.Http.Core;

namespace AuthorizationService.Contract
{
    public class LicensePatchDto : IConcurrency
    {
        public string Name { get; set; }
        public string  Description { get; set; }
        public string Concurrency { get; set; }

    }
}
