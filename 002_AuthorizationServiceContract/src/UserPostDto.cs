namespace AuthorizationService.Contract
{
    /// <summary>
    /// Creation payload for a user of an organisation; it carries no concurrency token.
    /// </summary>
    public class UserPostDto
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Password { get; set; }
    }
}
