/*
 * Carries a role Name alone, without RolePatchDto's Concurrency string.
 */
namespace AuthorizationService.Contract
{
    public class RolePostDto
    {
        public string Name { get; set; }
    }
}
