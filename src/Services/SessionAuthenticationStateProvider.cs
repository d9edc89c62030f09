using System.Net.Http.Json;
using System.Security.Claims;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;

namespace Website.Client.Services
{
    /// <summary>
    /// The remote authentication service whose user is the server's cookie session: the claims come from
    /// <c>api/auth/user</c> and go through the registered claims principal factory; sign-out stays the package's.
    /// A signed-in portal member adds a second identity, so that the portal's authorized pages let the member in
    /// while the shop's user (the primary identity) stays as the shop session has it.
    /// </summary>
    public class SessionAuthenticationStateProvider : RemoteAuthenticationService<RemoteAuthenticationState, RemoteUserAccount, ApiAuthorizationProviderOptions>
    {
        private readonly HttpClient http;
        private readonly ClientUserProvider portal;

        public SessionAuthenticationStateProvider(IJSRuntime jsRuntime, IOptionsSnapshot<RemoteAuthenticationOptions<ApiAuthorizationProviderOptions>> options,
            NavigationManager navigation, AccountClaimsPrincipalFactory<RemoteUserAccount> accountClaimsPrincipalFactory, HttpClient http, ClientUserProvider portal)
            : base(jsRuntime, options, navigation, accountClaimsPrincipalFactory)
        {
            this.http = http;
            this.portal = portal;
        }

        /// <summary>
        /// The portal identity is added after the factory has built the shop user, so the shop
        /// identity stays primary.
        /// </summary>
        protected override async ValueTask<ClaimsPrincipal> GetAuthenticatedUser()
        {
            // A failed request throws out of here; no user is built.
            var account = await http.GetFromJsonAsync<RemoteUserAccount>("api/auth/user");
            var user = await AccountClaimsPrincipalFactory.CreateUserAsync(account, Options.UserOptions);
            // This reads whatever ClientUserProvider.LoadAsync last set, so the portal identity
            // appears only if that load finished first.
            if (portal.IsAuthenticated)
                user.AddIdentity(new ClaimsIdentity(new[] { new Claim("name", portal.User.Name) }, "Portal"));
            return user;
        }
    }
}
