/*
 * Renders public pages and pages reached while signed in, and checks that each page's text
 * appears; an unknown path shows the not-found text.
 */
namespace Website.Tests;

public class StaticPageTests : ClientContext
{
    [Theory]
    [InlineData("/contacts", "Contact")]
    [InlineData("/terms", "Terms")]
    [InlineData("/privacy", "Privacy")]
    [InlineData("/no/such/page", "Something's missing.")]
    public void PublicScreensRenderTheirText(string url, string text)
    {
        var app = Open(url);
        app.WaitForAssertion(() => Assert.Contains(text, app.Markup));
    }

    [Theory]
    [InlineData("/norgs", "You dont have access to any galium enabled orgs")]
    [InlineData("/unauthorized", "You do not have permission to access this orgs panel")]
    public async Task SignedInScreensRenderTheirText(string url, string text)
    {
        // These pages are checked with a trade user's session, so they render as for someone
        // signed in.
        await SignIn("trade@cyralor.example", "Trade#2026");
        var app = Open(url);
        app.WaitForAssertion(() => Assert.Contains(text, app.Markup));
    }
}
