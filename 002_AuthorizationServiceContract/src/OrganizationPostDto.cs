/*
 * Carries just an organization Name, with no Id or Concurrency field.
 */
namespace AuthorizationService.Contract
{
    public class OrganizationPostDto
    {
        public string Name { get; set; }

    }
}
