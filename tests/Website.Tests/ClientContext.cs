using System.Net;
using System.Net.Http.Json;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.Mvc.Testing.Handlers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Website.Client;
using Website.Client.Services;
using Website.Server;
using Website.Shared;

namespace Website.Tests;

/// <summary>Renders the client wired as Program.cs wires it, talking to the stub server running in memory.</summary>
public abstract class ClientContext : BunitContext
{
    /// <summary>
    /// xunit makes a new instance for each test, so every test gets its own in-memory server and a
    /// fresh copy of its data.
    /// </summary>
    protected readonly WebApplicationFactory<Store> Server = new();
    /// <summary>
    /// One container across every handler the client creates, so a sign-in cookie is sent on later
    /// requests.
    /// </summary>
    private readonly CookieContainer cookies = new();

    // A first load starts the stub server and loads its data, which takes longer than bUnit's one second on a busy machine.
    static ClientContext() => DefaultWaitTimeout = TimeSpan.FromSeconds(10);

    protected ClientContext()
    {
        // Unplanned JS calls return default values instead of throwing.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // A 1280x800 window unless a test sets its own.
        JSInterop.Setup<SizePos>("getBrowserDims").SetResult(new SizePos { Width = 1280, Height = 800 });
        // bUnit's placeholders give way to the real authorization services the client registers.
        Services.RemoveAll<IAuthorizationService>();
        Services.RemoveAll<IAuthorizationPolicyProvider>();
        // The host builder reads the client's wwwroot/appsettings.json into IConfiguration.
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddJsonFile("appsettings.json").Build());
        // Each client handler gets a new cookie handler over the in-memory server, sharing the
        // same cookies.
        Services.AddClientServices(new Uri("http://localhost/"),
            () => new CookieContainerHandler(cookies) { InnerHandler = Server.Server.CreateHandler() });
    }

    protected BunitNavigationManager Nav => Services.GetRequiredService<BunitNavigationManager>();

    protected Store Data => Server.Services.GetRequiredService<Store>();

    /// <summary>Waits up to five seconds for a state that no render announces (a timer's work, a call made off the renderer).</summary>
    protected static async Task PollUntil(Func<bool> done)
    {
        // 100 tries 50 ms apart make five seconds. After the last try it returns without failing,
        // so the caller must assert the state itself.
        for (int i = 0; i < 100 && !done(); i++)
            await Task.Delay(50);
    }

    /// <summary>Opens a URL in the client's router, as the browser would on a first load.</summary>
    protected IRenderedComponent<App> Open(string url)
    {
        // Navigating first means the router sees this URL on its first render.
        Nav.NavigateTo(url);
        return Render<App>();
    }

    /// <summary>Signs in through the stub's own login, as the Login page does.</summary>
    protected async Task SignIn(string email, string pass)
    {
        var http = Services.GetRequiredService<PublicHttp>().Client;
        var response = await http.PostAsJsonAsync("api/auth/login", new Credentials { Email = email, Pass = pass });
        // A false Success fails the test here, before any page is opened.
        Assert.True((await response.Content.ReadFromJsonAsync<LoginResponse>()).Success);
    }

    /// <summary>Signs a portal member in through the Steam sign-in page and reads the member as the reload after it does.</summary>
    protected async Task SignInMember(string steamId)
    {
        var http = Services.GetRequiredService<HttpClient>();
        var response = await http.PostAsync("openid/steam/login", new FormUrlEncodedContent(new Dictionary<string, string> { ["steamid"] = steamId }));
        // The sign-in answers with a redirect; LoadAsync then reads the member as the reloaded
        // page would.
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        await Services.GetRequiredService<ClientUserProvider>().LoadAsync();
    }

    // MudBlazor's services dispose only asynchronously, and xunit disposes the test class synchronously.
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The client's services are disposed before the server they call.
            DisposeAsyncCore().AsTask().GetAwaiter().GetResult();
            Server.Dispose();
        }
        // The services were disposed above, so false keeps the base from disposing them again
        // synchronously.
        base.Dispose(false);
    }
}
