/*
 * Starts the Blazor WebAssembly client. It builds the host with App in the #app element and
 * HeadOutlet after head, and registers services through AddClientServices. It then loads the
 * portal user before the app runs. AddClientServices is also called by the tests, which pass a
 * handler so both named HttpClients talk to a stub server instead of the network.
 */
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using MudBlazor.Services;
using Website.Client;
using Website.Client.Services;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");
// The host's base address is the URI the app was served from, so API calls go back to that origin.
builder.Services.AddClientServices(new Uri(builder.HostEnvironment.BaseAddress));

var host = builder.Build();
// Portal pages test UserProvider.IsAuthenticated before their first await, so the portal user is read before the first render.
await host.Services.GetRequiredService<ClientUserProvider>().LoadAsync();
await host.RunAsync();

namespace Website.Client
{
    public static class ClientServices
    {
        /// <summary>Registers what the components inject; the tests call it too, handing in the stub server's handler.</summary>
        public static IServiceCollection AddClientServices(this IServiceCollection services, Uri baseAddress, Func<HttpMessageHandler> handler = null)
        {
            services.AddMudServices();
            // Two named clients on the same base address; their names are how the rest of the
            // client asks the factory for them.
            var pub = services.AddHttpClient("Website.PublicServerAPI", client => client.BaseAddress = baseAddress);
            var server = services.AddHttpClient("Website.ServerAPI", client => client.BaseAddress = baseAddress);
            // With no handler the clients keep the default primary handler; a given one replaces
            // it on both.
            if (handler != null)
            {
                pub.ConfigurePrimaryHttpMessageHandler(handler);
                server.ConfigurePrimaryHttpMessageHandler(handler);
            }
            // A component that injects a plain HttpClient gets the "Website.ServerAPI" client.
            services.AddScoped(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient("Website.ServerAPI"));
            services.AddScoped<PublicHttp>();
            // In WebAssembly the scoped and singleton services both last for the life of the
            // browser tab.
            services.AddSingleton<SessionData>();
            services.AddSingleton<Settings>();
            services.AddScoped<HtmlHelpers>();
            services.AddScoped<FacetStore>();
            services.AddScoped<NavigationStore>();
            services.AddScoped<ClientUserProvider>();

            services.AddAuthorizationCore();
            services.AddApiAuthorization().AddAccountClaimsPrincipalFactory<RoleClaimsPrincipalFactory>();
            // Added after AddApiAuthorization, so resolving one AuthenticationStateProvider
            // returns this one, as the container hands out the last registration.
            services.AddScoped<AuthenticationStateProvider, SessionAuthenticationStateProvider>();
            // Returns the collection so the call can be chained.
            return services;
        }
    }
}
