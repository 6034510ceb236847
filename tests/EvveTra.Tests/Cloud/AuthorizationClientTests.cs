using System;
using System.Linq;
using System.Threading.Tasks;
using AuthorizationService.Client;
using AuthorizationService.Client.Proxies;
using AuthorizationService.Contract;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Http.Proxy;
using EvveTra.Infrastructure.OpenIdConnect;
using Xunit;

namespace EvveTra.Tests.Cloud
{
    // Users, roles, organisations and licences through 001 against the authorisation stand-in.
    public class AuthorizationClientTests : IClassFixture<AuthorizationServiceStandIn>
    {
        private readonly TokenConfiguration _configuration = new TokenConfiguration();
        private readonly OrganizationsApi _organizations;
        private readonly UsersApi _users;
        private readonly RolesApi _roles;
        private readonly UserRolesApi _userRoles;
        private readonly LicensesApi _licenses;
        private readonly IOrganizationLicensesApi _organizationLicenses;

        public AuthorizationClientTests()
        {
            var client = new EvveTra.Infrastructure.Http.Core.HttpClient(_configuration);
            _organizations = new OrganizationsApi(client, TargetEnvironment.Development);
            _users = new UsersApi(client, TargetEnvironment.Development);
            _roles = new RolesApi(client, TargetEnvironment.Development);
            _userRoles = new UserRolesApi(client, TargetEnvironment.Development);
            _licenses = new LicensesApi(client, TargetEnvironment.Development);
            _organizationLicenses = new OrganizationLicensesApi(client, TargetEnvironment.Development);
        }

        private async Task<(OrganizationResponseDto Organization, UserResponseDto User)> AddUser(string password = "harbour")
        {
            var organization = await _organizations.AddAsync(new OrganizationPostDto { Name = "Marina " + Guid.NewGuid() }).Content();
            var user = await _users.AddAsync(organization.Id, new UserPostDto { Email = $"{Guid.NewGuid()}@yard.example", FirstName = "Ada", LastName = "Byron", Password = password }).Content();
            return (organization, user);
        }

        [Fact]
        public async Task ReadsUsersRolesOrganisationsAndLicences()
        {
            var (organization, user) = await AddUser();
            var role = await _roles.AddAsync(new RolePostDto { Name = "Designer" }).Content();
            (await _userRoles.AddAsync(user.Id, role.Id)).EnsureSuccessStatusCode();
            var licence = await _licenses.AddAsync(new LicensePostDto { Name = "EvveTra.LogiX" }).Content();
            (await _organizationLicenses.AddAsync(organization.Id, licence.Id)).EnsureSuccessStatusCode();

            Assert.Equal("Ada", (await _users.GetByEmailAsync(user.Email).Content()).FirstName);
            Assert.Equal(user.Id, Assert.Single(await _users.GetUsersAsync(organization.Id).Content()).Id);
            Assert.Equal("Byron", (await _users.GetByIdAsync(Guid.Empty, user.Id).Content()).LastName);
            Assert.Equal(role.Id, Assert.Single(await _userRoles.GetRolesByUserAsync(user.Id).Content()).Id);
            Assert.Contains(organization.Id, (await _organizations.ListAsync().Content()).Select(o => o.Id));
            Assert.Equal(licence.Id, Assert.Single(await _licenses.GetAsync(organization.Id).Content()).Id);
            Assert.Equal("EvveTra.LogiX", (await _organizationLicenses.GetByIdAsync(organization.Id, licence.Id).Content()).Name);
        }

        [Fact]
        public async Task ARefreshedTokenReadsTheSignedInUser()
        {
            var (_, user) = await AddUser("harbour");
            var tokenCreator = new TokenCreator(TargetEnvironment.Development);
            var refreshToken = (string)(await tokenCreator.RequestPasswordTokenAsync("studio", "secret", user.Email, "harbour"))["refresh_token"];

            _configuration.Token = await tokenCreator.RefreshTokenAsync("studio", "secret", refreshToken);
            Assert.Equal(user.Id, (await _users.GetCurrentUserAsync().Content()).Id);

            await Assert.ThrowsAsync<CustomHttpRequestException>(() => tokenCreator.RefreshTokenAsync("studio", "secret", "unknown"));
        }
    }
}
