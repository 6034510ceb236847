/*
 * Holds a licence check result: an optional status with its reason and expiry date, plus flags for
 * having any licence and a valid one.
 */
using AuthorizationService.Contract;
using System;

namespace EvveTra.Studio.Models
{
    public class LicenceInfo
    {
        public LicenseStatus? Status { get; set; }
        public string StatusReason { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public bool HasValidLicense { get; set; }
        public bool HasLicense { get; set; }
    }
}
