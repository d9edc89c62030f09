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
    /// </summary>
    public class SessionAuthenticationStateProvider : RemoteAuthenticationService<RemoteAuthenticationState, RemoteUserAccount, ApiAuthorizationProviderOptions>
    {
        private readonly HttpClient http;

        public SessionAuthenticationStateProvider(IJSRuntime jsRuntime, IOptionsSnapshot<RemoteAuthenticationOptions<ApiAuthorizationProviderOptions>> options,
            NavigationManager navigation, AccountClaimsPrincipalFactory<RemoteUserAccount> accountClaimsPrincipalFactory, HttpClient http)
            : base(jsRuntime, options, navigation, accountClaimsPrincipalFactory)
        {
            this.http = http;
        }

        protected override async ValueTask<ClaimsPrincipal> GetAuthenticatedUser()
        {
            var account = await http.GetFromJsonAsync<RemoteUserAccount>("api/auth/user");
            return await AccountClaimsPrincipalFactory.CreateUserAsync(account, Options.UserOptions);
        }
    }
}
