/*
 * Holds a signed-in user's name, password, access and refresh tokens, principal and identifier.
 */
using System;
using System.Security.Principal;

namespace EvveTra.Studio.Models
{
    public class User
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
        public string RefreshToken { get; set; }
        public IPrincipal Principal { get; set; }
        public Guid Id { get; set; }
    }
}
