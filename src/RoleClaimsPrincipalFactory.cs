/*
 * Replaces the role claims the base factory builds for a signed-in user with one claim per role
 * read from the account's additional properties. Unauthenticated users, and users without any role
 * claim, are returned as the base factory made them.
 */
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication.Internal;

namespace Website.Client;

public class RoleClaimsPrincipalFactory : AccountClaimsPrincipalFactory<RemoteUserAccount>
{
    public RoleClaimsPrincipalFactory(IAccessTokenProviderAccessor accessor) : base(accessor)
    {
    }

    public override async ValueTask<ClaimsPrincipal> CreateUserAsync(RemoteUserAccount account, RemoteAuthenticationUserOptions options)
    {
        var initialUser = await base.CreateUserAsync(account, options);

        if (initialUser.Identity.IsAuthenticated)
        {
            var userIdentity = (ClaimsIdentity)initialUser.Identity;

            var roleClaims = userIdentity.FindAll(userIdentity.RoleClaimType).ToList();

            if (roleClaims != null && roleClaims.Any())
            {
                foreach (var existingClaim in roleClaims)
                {
                    userIdentity.RemoveClaim(existingClaim);
                }

                // The value is looked up under the identity's role claim type, and the dictionary
                // indexer throws KeyNotFoundException if that key is absent.
                var rolesElem = account.AdditionalProperties[userIdentity.RoleClaimType];

                if (rolesElem is JsonElement roles)
                {
                    // A JSON array such as ["Admin","Dealer"] yields two claims, each typed with
                    // options.RoleClaim; any other value is read as one string.
                    if (roles.ValueKind == JsonValueKind.Array)
                    {
                        foreach (var role in roles.EnumerateArray())
                        {
                            userIdentity.AddClaim(new Claim(options.RoleClaim, role.GetString()));
                        }
                    }
                    else
                    {
                        userIdentity.AddClaim(new Claim(options.RoleClaim, roles.GetString()));
                    }
                }
            }
        }

        return initialUser;
    }
}
