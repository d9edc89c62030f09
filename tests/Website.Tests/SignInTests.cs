using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;

using Website.Client;

namespace Website.Tests;

public class SignInTests : ClientContext
{
    private static void Type(IRenderedComponent<App> app, string id, string value) => app.Find($"input[type={id}]").Input(value);

    [Fact]
    public void LoginWithStubUserReloadsIntoAccountSignedIn()
    {
        var app = Open("/auth/login");
        app.WaitForAssertion(() => app.Find("input[type=email]"));
        Type(app, "email", "trade@cyralor.example");
        Type(app, "password", "Trade#2026");
        app.Find("button").Click();

        app.WaitForAssertion(() => Assert.EndsWith("/account", Nav.Uri));
        Assert.True(Nav.History.First().Options.ForceLoad);

        // After the reload (a new scope) the session's claims are the user's, roles split by RoleClaimsPrincipalFactory.
        using var reloaded = Services.GetRequiredService<IServiceScopeFactory>().CreateScope();
        var user = reloaded.ServiceProvider.GetRequiredService<AuthenticationStateProvider>().GetAuthenticationStateAsync().Result.User;
        Assert.True(user.Identity.IsAuthenticated);
        Assert.True(user.IsInRole("TradeUser"));
        Assert.False(user.IsInRole("Admin"));
        Assert.Equal("BIK001", user.FindFirst("sageaccount").Value);
        Assert.Equal("Tom", user.FindFirst("firstname").Value);
    }

    [Fact]
    public async Task ToolbarPersonIconLinksToAccountOnceSignedIn()
    {
        await SignIn("admin@cyralor.example", "Admin#2026");
        var app = Open("/contacts");
        app.WaitForAssertion(() => Assert.Equal("account", app.Find("a.icon-link").GetAttribute("href")));
    }

    [Fact]
    public void WrongPasswordShowsFailureAndRepeatedFailuresLockTheAccount()
    {
        var app = Open("/auth/login");
        app.WaitForAssertion(() => app.Find("input[type=email]"));
        Type(app, "email", "browser@cyralor.example");
        Type(app, "password", "wrong");
        app.Find("button").Click();
        app.WaitForAssertion(() => Assert.Equal("Invalid login attempt", app.Find("span.error").TextContent.Trim()));

        for (int i = 0; i < 4; i++)
            app.Find("button").Click();
        app.WaitForAssertion(() => Assert.Equal("Acount locked", app.Find("span.error").TextContent.Trim()));

        // Locked out, the right password is refused too.
        Type(app, "password", "Browse#2026");
        app.Find("button").Click();
        app.WaitForAssertion(() => Assert.Equal("Acount locked", app.Find("span.error").TextContent.Trim()));
        Assert.DoesNotContain(Nav.History, h => h.Uri.EndsWith("account"));
    }

    [Fact]
    public void EmptyFieldsShowLoginValidatorMessages()
    {
        var app = Open("/auth/login");
        app.WaitForAssertion(() => app.Find("input[type=email]"));
        Type(app, "email", "x");
        Type(app, "email", "");
        Type(app, "password", "");

        app.WaitForAssertion(() => Assert.Contains("Password is required", app.Markup));
        Assert.Contains("Email is required", app.Markup);
        Assert.True(app.Find("button").HasAttribute("disabled"));
    }
}
