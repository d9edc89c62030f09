/*
 * Drives the whole client App through bUnit against the in-memory server to check the shared
 * layout. It covers the home page's intro, carousel and menus, and the wide or narrow navigation
 * chosen from the window size the getBrowserDims interop returns. It also covers the MudBlazor
 * drawer toggle and the dialogs and notifications raised through SessionData. Each test opens a
 * URL with Open and waits with WaitForAssertion for content that arrives after the server's data
 * loads. It then clicks and checks the markup that follows.
 */
using Microsoft.Extensions.DependencyInjection;
using AngleSharp.Dom;
using Website.Client.Services;

namespace Website.Tests;

public class LayoutTests : ClientContext
{
    [Fact]
    public void HomePageShowsCarouselIntroAndMenusInsideMainLayout()
    {
        var app = Open("/");

        // The intro and carousel markers appear only once the server's data is in, so they are
        // waited for; the asserts after them read markup these waits have already settled.
        app.WaitForAssertion(() => Assert.Contains("Welcome to Cyralor B2B", app.Find(".intro").InnerHtml));
        app.WaitForAssertion(() => Assert.Equal(3, app.FindAll(".carousel .marker").Count));
        // The slide on top is picked out by "z-index: 50" in its inline style, and the one beneath
        // it by 49.
        Assert.Contains("Velora 2027", app.Find(".carousel .item[style*='z-index: 50'] h1").TextContent);
        Assert.Contains("Find a Dealer", app.Find(".grid-container").InnerHtml);
        Assert.Equal(new[] { "Bikes", "Parts", "Brands" }, app.FindAll(".nav-menu-strip-item-link").Select(a => a.TextContent));
        Assert.Contains("Galium Portal", app.Markup);

        Assert.Equal("auth/login", app.Find("a.icon-link").GetAttribute("href"));

        // A marker dot puts its slide under the current one, which fades out.
        app.FindAll(".carousel .marker")[2].Click();
        // The chosen slide is waited for because it takes the layer below only after the click's
        // render.
        app.WaitForAssertion(() => Assert.Contains("Winter Kit", app.Find(".carousel .item[style*='z-index: 49'] h1").TextContent));
        Assert.Contains("anim-fade-out", app.Find(".carousel .item[style*='z-index: 50']").ClassName);
    }

    [Fact]
    public void MenuItemOpensItsPanelAndALinkNavigates()
    {
        var app = Open("/");
        // All four elements are waited for together, so the layout, sign-in link, wide menu strip
        // and carousel have all rendered before the menu click.
        app.WaitForAssertion(() => { app.Find(".loaded"); app.Find("a.icon-link"); app.Find(".nav-menu-strip-item-link"); app.Find(".carousel .marker"); });

        app.FindAll(".nav-menu-strip-item-link").First(a => a.TextContent == "Bikes").Click();

        app.WaitForAssertion(() => app.Find(".nav-menu-expanded"));
        var panel = app.Find(".nav-menu-expanded");
        Assert.Contains("Road", panel.TextContent);
        Assert.Contains("Full Suspension", panel.TextContent);
        // The open panel holds only the Bikes menu's entries, so a term from another menu must be
        // absent.
        Assert.DoesNotContain("Chains", panel.TextContent);

        panel.QuerySelectorAll("p").First(p => p.TextContent == "Race").Click();
        // Choosing an entry both moves the router to its search URL and closes the panel, checked
        // right after.
        app.WaitForAssertion(() => Assert.EndsWith("/search/race-bikes", Nav.Uri));
        Assert.Empty(app.FindAll(".nav-menu-expanded"));
    }

    [Fact]
    public void NarrowWindowShowsMenuIconThatOpensSmallNavigation()
    {
        // Replaces the 1280 by 800 result set in ClientContext before the first render; at 800
        // wide the layout shows the menu icon and no strip links.
        JSInterop.Setup<SizePos>("getBrowserDims").SetResult(new SizePos { Width = 800, Height = 600 });
        var app = Open("/");
        app.WaitForAssertion(() => { app.Find(".loaded"); app.Find("a.icon-link"); app.Find("svg[aria-label='Nav Menu']"); app.Find(".carousel .marker"); });
        Assert.Empty(app.FindAll(".nav-menu-strip-item-link"));

        app.Find("svg[aria-label='Nav Menu']").Click();
        app.WaitForAssertion(() => Assert.Contains("Bikes", app.Find(".nav-small-main-visible").TextContent));

        // The first link in the small navigation opens that menu's next level, whose entries then
        // show in the same visible container.
        app.Find(".nav-small-main-visible a").Click();
        app.WaitForAssertion(() => Assert.Contains("Road", app.Find(".nav-small-main-visible").TextContent));
    }

    [Fact]
    public void DrawerTogglesAndSessionDialogsAppearInTheLayout()
    {
        var app = Open("/contacts");
        // The drawer starts closed, and the first icon button flips it open and closed on each
        // click.
        app.WaitForAssertion(() => app.Find(".mud-drawer--closed"));
        app.FindAll("button.mud-icon-button").First().Click();
        app.WaitForAssertion(() => app.Find(".mud-drawer--open"));
        app.FindAll("button.mud-icon-button").First().Click();
        app.WaitForAssertion(() => app.Find(".mud-drawer--closed"));

        var session = Services.GetRequiredService<SessionData>();

        // A dialog that Ok opens is shown as the first one closes.
        app.InvokeAsync(() => session.ShowModalDialog("Saved", "Saved.", DialogButtons.Ok, () => session.ShowModalDialog("Next", "Next step", DialogButtons.Ok)));
        app.WaitForAssertion(() => Assert.Contains("Saved.", app.Markup));
        app.Find("#ok-btn").Click();
        // Checked straight after the click with no wait: the second dialog takes the first one's
        // place without the fade-out class on its wrapper.
        Assert.DoesNotContain("fade-out-anim", app.Find(".dialog").ParentElement.ClassName);
        Assert.Contains("Next step", app.Find(".dialog").TextContent);

        bool yes = false;
        // Yes and No are combined as flags; the callback runs on Yes, and since it opens nothing
        // further the dialog then fades out.
        app.InvokeAsync(() => session.ShowModalDialog("Delete user", "<b>Are you sure?</b>", DialogButtons.Yes | DialogButtons.No, () => yes = true));
        app.WaitForAssertion(() => Assert.Contains("Are you sure?", app.Markup));
        app.FindAll("button").First(b => b.TextContent.Trim() == "Yes").Click();
        Assert.True(yes);
        Assert.Contains("fade-out-anim", app.Find(".dialog").ParentElement.ClassName);

        app.InvokeAsync(() => session.ShowNotifiction("Item Added To Basket", "There's now 1 item in your basket."));
        app.WaitForAssertion(() => Assert.Contains("There's now 1 item in your basket.", app.Markup));
    }
}
