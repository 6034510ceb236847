/*
 * Carries a license's Name and Description, with no Id or Concurrency field.
 */
namespace AuthorizationService.Contract
{
    public class LicensePostDto
    {
        public string Name { get; set; }
        public string  Description { get; set; }

    }
}
