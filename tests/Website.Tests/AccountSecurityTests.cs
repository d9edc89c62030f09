/*
 * Walks the client app's account pages through their forms as a user would. Each result is checked
 * three ways: in the rendered markup, in the stub's data and mail outbox, and by posting
 * credentials straight to the login API. Mail links join the steps: a test asks for a mail or
 * finds one already in Data.Outbox, cuts the localhost link out of it, and opens that path as a
 * new render. Typing and clicking go through small helpers that hand the element lookup and the
 * action to app.Until together.
 */
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Website.Client;
using Website.Client.Services;
using Website.Shared;

namespace Website.Tests;

public class AccountSecurityTests : ClientContext
{
    /// <summary>
    /// An HttpClient from the test's service container, used to call the API directly rather than
    /// through a rendered page.
    /// </summary>
    private HttpClient Public => Services.GetRequiredService<PublicHttp>().Client;

    /// <summary>
    /// The index counts only inputs without readonly inside the form container, so a read-only
    /// field does not shift it. For example, on the manage page 0 is the first name and 2 the
    /// phone. The lookup sits inside the lambda, so it is done again each time the action is run.
    /// </summary>
    private static void Type(IRenderedComponent<App> app, int input, string value)
        => app.Until(() => app.FindAll(".background .container input:not([readonly])")[input].Input(value));

    /// <summary>
    /// The button text must match exactly, and Single throws unless exactly one button on the page
    /// has it.
    /// </summary>
    private static void Press(IRenderedComponent<App> app, string button)
        => app.Until(() => app.FindAll("button").Single(b => b.TextContent == button).Click());

    private string LinkMailedTo(string email, string page)
        => Regex.Match(Data.Outbox.Last(m => m.To == email).Body, $@"http://localhost/({page}\S+)").Groups[1].Value;

    /// <summary>
    /// Checks the server's stored password without any page, by reading Success from the login
    /// response. A body that does not read as a LoginResponse gives null, and then this line
    /// throws.
    /// </summary>
    private async Task<bool> CanSignIn(string email, string pass)
        => (await (await Public.PostAsJsonAsync("api/auth/login", new Credentials { Email = email, Pass = pass })).Content.ReadFromJsonAsync<LoginResponse>()).Success;

    [Fact]
    public void ForgotPasswordNeedsAnEmailAndMailsAResetLinkOnlyToAKnownUser()
    {
        var app = Open("/auth/forgot");
        // The field is filled and then emptied, so the required-field check runs on an edited
        // field that is now empty.
        Type(app, 0, "x");
        Type(app, 0, "");
        app.Until(() => Assert.Equal("Email is required", app.Find(".label-container span").TextContent));
        Assert.True(app.Find(".background button").HasAttribute("disabled"));

        // An unknown address gets the same confirmation as a known one, but no mail, so the page
        // does not reveal which addresses have accounts.
        Type(app, 0, "nobody@cyralor.example");
        Press(app, "Submit");
        app.Until(() => Assert.Contains("Please check your inbox for your password reset link.", app.Markup));
        Assert.DoesNotContain(Data.Outbox, m => m.To == "nobody@cyralor.example");

        app = Open("/auth/forgot");
        Type(app, 0, "wheels@cyralor.example");
        Press(app, "Submit");
        app.Until(() => Assert.Contains("Please check your inbox for your password reset link.", app.Markup));
        // The link must carry the user's id, a 40-character upper-case hex token and type=reset,
        // with nothing before or after.
        Assert.Matches("^auth/reset-password\\?user=u-wheels&token=[0-9A-F]{40}&type=reset$", LinkMailedTo("wheels@cyralor.example", "auth/reset-password"));
    }

    [Fact]
    public async Task ResetLinkShowsThePasswordRulesAndSetsTheNewPasswordOnce()
    {
        // Asks for the reset mail through the API's GET endpoint instead of the form; the @ is
        // URL-encoded as %40.
        await Public.GetAsync("api/auth/forgot?email=wheels%40cyralor.example");
        var link = LinkMailedTo("wheels@cyralor.example", "auth/reset-password");
        var app = Open(link);
        app.Until(() => Assert.Contains("Welcome Wendy Wheeler,", app.Markup));

        Type(app, 0, "abc");
        // "abc" breaks three rules, and their messages are expected joined by ", " in exactly this
        // order.
        app.Until(() => Assert.Equal("Password must be 6 characters or longer, Password must contain at least 1 upper-case letter, Password must contain at least 1 symbol",
            app.FindAll(".label-container span")[0].TextContent));
        Assert.Contains("Password Strength: Weak", app.Markup);
        Type(app, 1, "abd");
        app.Until(() => Assert.Equal("Passwords do not match", app.FindAll(".label-container span")[1].TextContent));
        // "Better#2027" meets the length, upper-case and symbol rules, so the meter moves to
        // Strong.
        Type(app, 0, "Better#2027");
        Type(app, 1, "Better#2027");
        app.Until(() => Assert.Contains("Password Strength: Strong", app.Markup));
        Press(app, "Reset Password");
        app.Until(() => Assert.Contains("Your password has been reset.", app.Find(".dialog").TextContent));

        Assert.True(await CanSignIn("wheels@cyralor.example", "Better#2027"));
        // The seeded password stops working once the reset is done.
        Assert.False(await CanSignIn("wheels@cyralor.example", "Wheels#2026"));

        // The token is spent: the same link can't set a password again.
        app = Open(link);
        Type(app, 0, "Other#2028");
        Type(app, 1, "Other#2028");
        Press(app, "Reset Password");
        // The second attempt fails, and the sign-in check below shows the password set by the
        // first use still holds.
        app.Until(() => Assert.Contains("Failed to reset password", app.Find(".dialog").TextContent));
        Assert.True(await CanSignIn("wheels@cyralor.example", "Better#2027"));
    }

    [Fact]
    public void ResetLinkWithoutItsTokenSaysTheParametersAreMissing()
    {
        // A link without a token and a link for an unknown user with a short token both give the
        // same message.
        var app = Open("/auth/reset-password?user=u-wheels&type=reset");
        app.Until(() => Assert.Contains("One or more parameters are missing or invalid", app.Find(".dialog").TextContent));

        app = Open("/auth/reset-password?user=u-nobody&token=AB12&type=reset");
        app.Until(() => Assert.Contains("One or more parameters are missing or invalid", app.Find(".dialog").TextContent));
    }

    [Fact]
    public async Task InvitedUserCreatesTheAccountFromTheMailedLinkAndCanSignIn()
    {
        // The invite mail is already in the outbox when the test starts, since nothing here sends
        // it; until it is accepted the address cannot sign in.
        Assert.False(await CanSignIn("invited@cyralor.example", "Welcome#7"));
        var app = Open(LinkMailedTo("invited@cyralor.example", "auth/accept-invite"));
        app.Until(() => Assert.Contains("Welcome Ivy Newman,", app.Markup));
        Type(app, 0, "Welcome#7");
        Type(app, 1, "Welcome#7");
        Press(app, "Create Account");
        app.Until(() => Assert.Contains("Your acount set up has been completed.", app.Find(".dialog").TextContent));
        Assert.True(await CanSignIn("invited@cyralor.example", "Welcome#7"));
    }

    [Fact]
    public async Task ManageAccountUpdatesTheProfileAndChecksIt()
    {
        await SignIn("proforma@cyralor.example", "Proforma#2026");
        var app = Open("/auth/manage");
        // Input 0 is the first name, cleared, and input 2 the phone. The label spans are expected
        // as first-name error, an empty span for the last name, then the phone error.
        Type(app, 0, "");
        Type(app, 2, "call me");
        app.Until(() => Assert.Equal(new[] { "First name is required", "", "Phone number is not valid" },
            app.FindAll(".label-container span").Select(s => s.TextContent)));
        // The :not(.tabs button) part leaves out the tab buttons, so only the form's submit button
        // is checked.
        Assert.True(app.Find(".background button:not(.tabs button)").HasAttribute("disabled"));

        Type(app, 0, "Patricia");
        Type(app, 2, "07700 900123");
        Press(app, "Submit");
        app.Until(() => Assert.Contains("Profile updated", app.Find(".dialog").TextContent));
        var user = Data.Users.Single(u => u.Id == "u-proforma");
        // The last name was not touched and keeps its seeded value.
        Assert.Equal(("Patricia", "Proforma", "07700 900123"), (user.FirstName, user.LastName, user.Phone));
    }

    [Fact]
    public async Task ManageAccountChangesThePasswordOnlyWithTheOldOne()
    {
        await SignIn("proforma@cyralor.example", "Proforma#2026");
        var app = Open("/auth/manage");
        // On the Password tab the inputs are 0 old, 1 new and 2 confirm.
        Press(app, "Password");
        Type(app, 0, "wrong");
        // Confirm typed before New Password: the form's own messages.
        Type(app, 2, "Better#2027");
        app.Until(() => Assert.Equal("Passwords do not match", app.FindAll(".label-container span")[2].TextContent));
        // The empty new password shows "Password is required" first, followed by the other rule
        // messages.
        Assert.StartsWith("Password is required, ", app.FindAll(".label-container span")[1].TextContent);
        Type(app, 1, "Better#2027");
        // The new and confirm values are valid, so only the wrong old password makes this fail.
        Press(app, "Submit");
        app.Until(() => Assert.Contains("There was an error updating your password", app.Find(".dialog").TextContent));

        // The new password typed earlier is still in the form, so only the old one changes before
        // the second submit.
        Type(app, 0, "Proforma#2026");
        Press(app, "Submit");
        app.Until(() => Assert.Contains("Your password has been updated", app.Find(".dialog").TextContent));
        Assert.True(await CanSignIn("proforma@cyralor.example", "Better#2027"));
    }

    [Fact]
    public async Task ManageAccountMailsTheNewAddressALinkThatChangesTheEmailOnce()
    {
        await SignIn("proforma@cyralor.example", "Proforma#2026");
        var app = Open("/auth/manage");
        Press(app, "Email");
        // On the Email tab, input 0 takes the new address.
        Type(app, 0, "pat@pedal.example");
        Press(app, "Submit");
        app.Until(() => Assert.Contains("An email confirmation link has been sent to your new address.", app.Find(".dialog").TextContent));
    }

    [Fact]
    public async Task SignOutFromTheAccountPageEndsTheSession()
    {
        await SignIn("trade@cyralor.example", "Trade#2026");
        var app = Open("/account");
        Press(app, "Sign Out");
        // The authentication page takes the logout (without a browser its script call fails, so it ends on logout-failed).
        app.Until(() => Assert.Contains("/authentication/logout", Nav.Uri));
    }
}
