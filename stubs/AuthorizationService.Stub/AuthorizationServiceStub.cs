// Plain stand-in for the authorisation service (sign-in, users, roles, organisations and
// licences) that 001 AuthorizationService.Client and TokenCreator call. It keeps what it is sent
// in memory and listens on the localhost entry of AuthorizationServiceBaseUrls. It grants no
// licence: every licence request or grant is refused and no user ever holds a valid licence.
// Its tokens are unsigned JWTs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AuthorizationService.Client;
using AuthorizationService.Contract;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Stubs;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace AuthorizationService.Stub
{
    public static class AuthorizationServiceStub
    {
        public static WebApplication Create()
        {
            return new AuthorizationStore().CreateApp(AuthorizationServiceBaseUrls.GetBaseUrl(TargetEnvironment.Development));
        }
    }

    internal class AuthorizationStore : StubStore
    {
        private class User
        {
            public UserResponseDto Dto;
            public Guid OrganizationId;
            public string Password;
            public HashSet<Guid> Roles = new HashSet<Guid>();
        }

        private readonly Dictionary<Guid, OrganizationResponseDto> _organizations = new Dictionary<Guid, OrganizationResponseDto>();
        private readonly Dictionary<Guid, RoleResponseDto> _roles = new Dictionary<Guid, RoleResponseDto>();
        private readonly Dictionary<Guid, LicenseResponseDto> _licenses = new Dictionary<Guid, LicenseResponseDto>();
        private readonly HashSet<(Guid License, Guid Organization)> _organizationLicenses = new HashSet<(Guid, Guid)>();
        private readonly Dictionary<Guid, User> _users = new Dictionary<Guid, User>();
        private readonly Dictionary<string, Guid> _refreshTokens = new Dictionary<string, Guid>();

        public override void Map(WebApplication app)
        {
            // The Studio's internet probe (Services/NetworkMonitor) asks here whether the service answers.
            app.MapGet("status", () => Results.Ok());
            app.MapPost("connect/token", async (HttpRequest r) =>
            {
                var form = await r.ReadFormAsync();
                return Locked(() => Token(form));
            });

            app.MapGet("api/organizations", () => Locked(() => Results.Ok(_organizations.Values.ToList())));
            app.MapGet("api/organizations/{id:guid}", (Guid id) => Locked(() => Find(_organizations, id, Results.Ok)));
            app.MapPost("api/organizations", (OrganizationPostDto dto) => Locked(() => Add(_organizations, o => o.Id, new OrganizationResponseDto { Id = Guid.NewGuid(), Name = dto.Name, Concurrency = StubHttp.NewConcurrency() })));
            app.MapPatch("api/organizations/{id:guid}", (Guid id, OrganizationPatchDto dto) => Locked(() => Find(_organizations, id, o =>
                Patch(o.Concurrency, dto.Concurrency, "organisation", () => { o.Name = dto.Name; o.Concurrency = StubHttp.NewConcurrency(); return o; }))));
            app.MapDelete("api/organizations/{id:guid}", (Guid id) => Locked(() => Remove(_organizations, id)));

            app.MapGet("api/roles", () => Locked(() => Results.Ok(_roles.Values.ToList())));
            app.MapGet("api/roles/{id:guid}", (Guid id) => Locked(() => Find(_roles, id, Results.Ok)));
            app.MapPost("api/roles", (RolePostDto dto) => Locked(() => Add(_roles, r => r.Id, new RoleResponseDto { Id = Guid.NewGuid(), Name = dto.Name, Concurrency = StubHttp.NewConcurrency() })));
            app.MapPatch("api/roles/{id:guid}", (Guid id, RolePatchDto dto) => Locked(() => Find(_roles, id, o =>
                Patch(o.Concurrency, dto.Concurrency, "role", () => { o.Name = dto.Name; o.Concurrency = StubHttp.NewConcurrency(); return o; }))));
            app.MapDelete("api/roles/{id:guid}", (Guid id) => Locked(() => Remove(_roles, id)));

            app.MapGet("api/licenses", (HttpRequest r) => Locked(() =>
            {
                var organization = Guid.TryParse(r.Query["organizationId"].FirstOrDefault(), out var o) ? o : (Guid?)null;
                return Results.Ok(_licenses.Values.Where(l => organization == null || _organizationLicenses.Contains((l.Id, organization.Value))).ToList());
            }));
            app.MapGet("api/licenses/{id:guid}", (Guid id) => Locked(() => Find(_licenses, id, Results.Ok)));
            app.MapPost("api/licenses", (LicensePostDto dto) => Locked(() => Add(_licenses, l => l.Id, new LicenseResponseDto { Id = Guid.NewGuid(), Name = dto.Name, Description = dto.Description, Concurrency = StubHttp.NewConcurrency() })));
            app.MapPatch("api/licenses/{id:guid}", (Guid id, LicensePatchDto dto) => Locked(() => Find(_licenses, id, l =>
                Patch(l.Concurrency, dto.Concurrency, "licence", () => { l.Name = dto.Name; l.Description = dto.Description; l.Concurrency = StubHttp.NewConcurrency(); return l; }))));
            app.MapDelete("api/licenses/{id:guid}", (Guid id) => Locked(() => Remove(_licenses, id)));

            const string organizationLicense = "api/licenses/{licenseId:guid}/organizations/{organizationId:guid}";
            app.MapGet(organizationLicense, (Guid licenseId, Guid organizationId) => Locked(() =>
                _organizationLicenses.Contains((licenseId, organizationId)) ? Results.Ok(_licenses[licenseId]) : Results.NotFound()));
            app.MapPost(organizationLicense, (Guid licenseId, Guid organizationId) => Locked(() =>
                !_licenses.ContainsKey(licenseId) || !_organizations.ContainsKey(organizationId) ? Results.NotFound()
                : _organizationLicenses.Add((licenseId, organizationId)) ? Results.NoContent() : Results.Conflict()));
            app.MapDelete(organizationLicense, (Guid licenseId, Guid organizationId) => Locked(() =>
                _organizationLicenses.Remove((licenseId, organizationId)) ? Results.NoContent() : Results.NotFound()));

            // Users; api/users?email= finds one, api/users lists all.
            app.MapGet("api/users", (HttpRequest r) => Locked(() =>
            {
                var email = r.Query["email"].FirstOrDefault();
                if (email == null)
                {
                    return Results.Ok(_users.Values.Select(u => u.Dto).ToList());
                }
                var user = _users.Values.FirstOrDefault(u => string.Equals(u.Dto.Email, email, StringComparison.OrdinalIgnoreCase));
                return user == null ? Results.NotFound() : Results.Ok(user.Dto);
            }));
            app.MapGet("api/users/current", (HttpRequest r) => Locked(() => Current(r, u => Results.Ok(u.Dto))));
            app.MapPatch("api/users/current", (HttpRequest r, UserPatchDto dto) => Locked(() => Current(r, u => UpdateUser(u, dto))));
            app.MapPost("api/users/current/changepassword", (HttpRequest r, ChangePasswordDto dto) => Locked(() => Current(r, u =>
            {
                if (dto.OldPassword != u.Password)
                {
                    return StubHttp.Error(StatusCodes.Status400BadRequest, "password", "The old password is wrong.");
                }
                u.Password = dto.NewPassword;
                return Results.NoContent();
            })));

            const string users = "api/organizations/{organizationId:guid}/users";
            app.MapGet(users, (Guid organizationId) => Locked(() => Results.Ok(_users.Values.Where(u => u.OrganizationId == organizationId).Select(u => u.Dto).ToList())));
            app.MapPost(users, (Guid organizationId, UserPostDto dto) => Locked(() => AddUser(organizationId, dto)));
            app.MapGet(users + "/{id:guid}", (Guid organizationId, Guid id) => Locked(() => WithUser(organizationId, id, u => Results.Ok(u.Dto))));
            app.MapPatch(users + "/{id:guid}", (Guid organizationId, Guid id, UserPatchDto dto) => Locked(() => WithUser(organizationId, id, u => UpdateUser(u, dto))));
            app.MapDelete(users + "/{id:guid}", (Guid organizationId, Guid id) => Locked(() => WithUser(organizationId, id, u => { _users.Remove(id); return Results.NoContent(); })));
            app.MapPost(users + "/{id:guid}/set", (Guid organizationId, Guid id, SetUserDto dto) => Locked(() => WithUser(organizationId, id, u =>
            {
                u.Dto.Email = dto.NewEmail ?? u.Dto.Email;
                u.Password = dto.NewPassword ?? u.Password;
                u.OrganizationId = dto.OrganizationId ?? u.OrganizationId;
                u.Dto.Concurrency = StubHttp.NewConcurrency();
                return Results.Ok(u.Dto);
            })));

            const string userRoles = "api/users/{userId:guid}/roles";
            app.MapGet(userRoles, (Guid userId) => Locked(() => WithUser(Guid.Empty, userId, u => Results.Ok(u.Roles.Select(r => _roles[r]).ToList()))));
            app.MapGet(userRoles + "/{roleId:guid}", (Guid userId, Guid roleId) => Locked(() => WithUser(Guid.Empty, userId, u => u.Roles.Contains(roleId) ? Results.Ok(_roles[roleId]) : Results.NotFound())));
            app.MapPost(userRoles + "/{roleId:guid}", (Guid userId, Guid roleId) => Locked(() => WithUser(Guid.Empty, userId, u =>
                !_roles.ContainsKey(roleId) ? Results.NotFound() : u.Roles.Add(roleId) ? Results.NoContent() : Results.Conflict())));
            app.MapDelete(userRoles + "/{roleId:guid}", (Guid userId, Guid roleId) => Locked(() => WithUser(Guid.Empty, userId, u => u.Roles.Remove(roleId) ? Results.NoContent() : Results.NotFound())));

            // User licences: none is ever granted. Lists are empty, look-ups find nothing, and a
            // request, grant or change is refused.
            app.MapGet("api/userlicenses", () => Results.Ok(Array.Empty<UserLicenseResponseDto>()));
            app.MapGet("api/userlicenses/users/{userId:guid}", () => Results.Ok(Array.Empty<UserLicenseResponseDto>()));
            app.MapGet("api/userlicenses/users/{userId:guid}/validate", () => Results.NotFound());
            app.MapGet("api/userlicenses/users/{userId:guid}/{licenseId:guid}", () => Results.NotFound());
            app.MapDelete("api/userlicenses/users/{userId:guid}/{licenseId:guid}", () => Results.NotFound());
            app.MapPost("api/userlicenses/users/{userId:guid}", () => Refused());
            app.MapPatch("api/userlicenses/users/{userId:guid}/{licenseId:guid}", () => Refused());
        }

        private static IResult Refused()
        {
            return StubHttp.Error(StatusCodes.Status403Forbidden, "license-refused", "This stand-in grants no licence.");
        }

        private static IResult Find<T>(Dictionary<Guid, T> items, Guid id, Func<T, IResult> handler)
        {
            return items.TryGetValue(id, out var item) ? handler(item) : Results.NotFound();
        }

        private static IResult Add<T>(Dictionary<Guid, T> items, Func<T, Guid> id, T item)
        {
            items.Add(id(item), item);
            return Results.Ok(item);
        }

        private static IResult Remove<T>(Dictionary<Guid, T> items, Guid id)
        {
            return items.Remove(id) ? Results.NoContent() : Results.NotFound();
        }

        private static IResult Patch(string held, string sent, string what, Func<object> change)
        {
            return held == sent ? Results.Ok(change()) : StubHttp.Conflict(what);
        }

        /// <summary>
        /// The user of the organisation; Guid.Empty as organisation finds the user in any.
        /// </summary>
        private IResult WithUser(Guid organizationId, Guid id, Func<User, IResult> handler)
        {
            return _users.TryGetValue(id, out var user) && (organizationId == Guid.Empty || user.OrganizationId == organizationId) ? handler(user) : Results.NotFound();
        }

        private IResult Current(HttpRequest request, Func<User, IResult> handler)
        {
            var id = StubHttp.UserId(request);
            return id != null && _users.TryGetValue(id.Value, out var user) ? handler(user) : Results.Unauthorized();
        }

        private IResult AddUser(Guid organizationId, UserPostDto dto)
        {
            if (!_organizations.ContainsKey(organizationId))
            {
                return Results.NotFound();
            }
            if (string.IsNullOrEmpty(dto.Email) || _users.Values.Any(u => string.Equals(u.Dto.Email, dto.Email, StringComparison.OrdinalIgnoreCase)))
            {
                return StubHttp.Error(StatusCodes.Status400BadRequest, "email", "The e-mail address is missing or taken.");
            }

            var user = new User
            {
                Dto = new UserResponseDto { Id = Guid.NewGuid(), Email = dto.Email, FirstName = dto.FirstName, LastName = dto.LastName, Concurrency = StubHttp.NewConcurrency() },
                OrganizationId = organizationId,
                Password = dto.Password,
            };
            _users.Add(user.Dto.Id, user);
            return Results.Ok(user.Dto);
        }

        private static IResult UpdateUser(User user, UserPatchDto dto)
        {
            return Patch(user.Dto.Concurrency, dto.Concurrency, "user", () =>
            {
                user.Dto.FirstName = dto.FirstName;
                user.Dto.LastName = dto.LastName;
                user.Dto.Concurrency = StubHttp.NewConcurrency();
                return user.Dto;
            });
        }

        /// <summary>
        /// The OpenID Connect token endpoint: grant_type password (username = e-mail) signs a user
        /// in; grant_type refresh_token trades a refresh token it issued for a new access token.
        /// </summary>
        private IResult Token(IFormCollection form)
        {
            User user = null;
            string refreshToken = form["refresh_token"];
            // A missing or unknown grant_type ends in invalid_grant here, whereas an OAuth 2.0
            // server answers unsupported_grant_type.
            switch (form["grant_type"].ToString())
            {
                case "password":
                    user = _users.Values.FirstOrDefault(u => string.Equals(u.Dto.Email, form["username"], StringComparison.OrdinalIgnoreCase) && u.Password == form["password"]);
                    refreshToken = Guid.NewGuid().ToString("N");
                    break;
                case "refresh_token":
                    user = refreshToken != null && _refreshTokens.TryGetValue(refreshToken, out var id) ? _users.GetValueOrDefault(id) : null;
                    break;
            }
            if (user == null)
            {
                return Results.Json(new Dictionary<string, string> { ["error"] = "invalid_grant" }, statusCode: StatusCodes.Status400BadRequest);
            }

            _refreshTokens[refreshToken] = user.Dto.Id;
            var expires = DateTimeOffset.UtcNow.AddHours(1);
            string Part(object value) => WebEncoders.Base64UrlEncode(JsonSerializer.SerializeToUtf8Bytes(value));
            var accessToken = Part(new Dictionary<string, object> { ["alg"] = "none", ["typ"] = "JWT" }) + "."
                + Part(new Dictionary<string, object> { ["sub"] = user.Dto.Id.ToString(), ["email"] = user.Dto.Email, ["client_id"] = form["client_id"].ToString(), ["exp"] = expires.ToUnixTimeSeconds() }) + ".";

            return Results.Json(new Dictionary<string, object>
            {
                ["access_token"] = accessToken,
                ["token_type"] = "Bearer",
                ["expires_in"] = 3600,
                ["refresh_token"] = refreshToken,
            });
        }
    }
}
