/*
 * Tests the signed-in portal shell: the redirect to sign-in, the drawer's role-based links, the
 * organisation switcher in the app bar, profile edits and picture upload, and the link page. Each
 * test signs in a seeded member with SignInMember, opens a route with Open, and checks the markup
 * against the Data store or the navigation history in Nav. Its public constants and Guids are
 * imported by the other Portal-collection classes through using static.
 */
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Website.Client.Services;

namespace Website.Tests;

/// <summary>The portal's layout keeps its instances in static fields, so its tests run apart from the others.</summary>
[CollectionDefinition("Portal", DisableParallelization = true)]
public class PortalCollection { }

[Collection("Portal")]
public class PortalTests : ClientContext
{
    /// <summary>
    /// Ada is owner of EU, and Ben is a member whose drawer card reads "Moderator".
    /// </summary>
    public const string Ada = "76561198000000001", Ben = "76561198000000002";
    /// <summary>
    /// Ids of the two seeded organisations, used as keys into Data and in membership lookups.
    /// </summary>
    public static readonly Guid EU = Guid.Parse("6f1c2a4e-0b7d-4c55-9a3e-1d2f3a4b5c01"), Nordic = Guid.Parse("6f1c2a4e-0b7d-4c55-9a3e-1d2f3a4b5c02");

    [Fact]
    public async Task PortalPageSignedOutGoesToSteamSignInWhereASeededMemberSignsIn()
    {
        // Opened signed out, a portal page sends the browser to the login route.
        var app = Open("/personal/account");
        app.WaitForAssertion(() => Assert.EndsWith("/authentication/login", Nav.Uri));

        app.WaitForAssertion(() => app.Find("button").Click());
        // The sign-in button leads to the Steam OpenID route; History.First is the latest entry,
        // and ForceLoad means a full page load rather than client routing.
        app.WaitForAssertion(() => Assert.Equal("http://localhost/openid/steam/login", Nav.Uri));
        Assert.True(Nav.History.First().Options.ForceLoad);

        await SignInMember(Ada);
        // After SignInMember the ClientUserProvider holds the member's name.
        Assert.Equal("Ada", Services.GetRequiredService<ClientUserProvider>().User.Name);
    }

    [Fact]
    public async Task DrawerShowsPersonCardAndTheLinksTheMembersRolesAllow()
    {
        await SignInMember(Ada);
        var app = Open("/");
        // The owner's drawer lists Permissions and Muting and its card shows "Owner".
        app.WaitForAssertion(() => Assert.Contains("Permissions", app.Find(".mud-drawer").TextContent));
        Assert.Contains("Owner", app.Find(".mud-drawer .mud-card").TextContent);
        Assert.Contains("Muting", app.Find(".mud-drawer").TextContent);

        await DisposeComponentsAsync();
        await SignInMember(Ben);
        app = Open("/");
        app.WaitForAssertion(() => Assert.Contains("Moderator", app.Find(".mud-drawer .mud-card").TextContent));
        // Ben's drawer lists Muting but not Permissions.
        app.WaitForAssertion(() => Assert.DoesNotContain("Permissions", app.Find(".mud-drawer").TextContent));
        Assert.Contains("Muting", app.Find(".mud-drawer").TextContent);
    }

    [Fact]
    public async Task NetworkSelectSwitchesTheActiveOrganisation()
    {
        await SignInMember(Ada);
        var app = Open("/link");
        // The app bar select shows the active organisation.
        app.WaitForAssertion(() => Assert.Equal("Galium Rust EU", app.Find(".mud-appbar input").GetAttribute("value")));

        // The history length is kept so a later navigation can be detected.
        var visited = Nav.History.Count;
        app.Find(".mud-appbar .mud-input-control").Click();
        app.WaitForAssertion(() => app.FindAll(".mud-popover-open .mud-list-item").Single(i => i.TextContent.Contains("Nordic")).Click());

        // Choosing Nordic writes CurrentOrg for Ada; the wait is raised to five seconds for that
        // save.
        app.WaitForAssertion(() => Assert.Equal(Nordic, Data.Members.Single(m => m.SteamID == Ada).CurrentOrg), TimeSpan.FromSeconds(5));
        Assert.Equal("Nordic Wipe Network", app.Find(".mud-appbar input").GetAttribute("value"));
        // The page in view is loaded again, on the new organisation.
        await PollUntil(() => Nav.History.Count > visited);
        // The new entry reloads the same URI with ForceLoad set.
        Assert.Equal(("http://localhost/link", true), (Nav.History.First().Uri, Nav.History.First().Options.ForceLoad));
    }

    [Fact]
    public async Task ProfileSavesItsEditsAndRefusesToSaveNone()
    {
        await SignInMember(Ben);
        var app = Open("/personal/account");
        // Saving with nothing changed is refused with a message.
        app.WaitForAssertion(() => app.FindAll("button").Single(b => b.TextContent == "Save Changes").Click());
        app.WaitForAssertion(() => Assert.Contains("You have no edits to save", app.Markup));

        // Display name and token are filled separately and saved together, and the drawer card
        // then shows the new name.
        app.FindAll(".mud-input-control").Single(c => c.TextContent.Contains("Display Name")).QuerySelector("input").Change("Benedict");
        app.FindAll(".mud-input-control").Single(c => c.TextContent.Contains("BM Token")).QuerySelector("input").Change("bm-token");
        app.FindAll("button").Single(b => b.TextContent == "Save Changes").Click();

        app.WaitForAssertion(() => Assert.Contains("your settings have been saved", app.Markup));
        var ben = Data.Members.Single(m => m.SteamID == Ben);
        Assert.Equal(("Benedict", "bm-token"), (ben.Name, ben.BMToken));
        app.WaitForAssertion(() => Assert.Contains("Benedict", app.Find(".mud-drawer .mud-card").TextContent));
    }

    [Fact]
    public async Task ProfilePictureUploadStoresTheImageUnlessOver8Mb()
    {
        await SignInMember(Ben);
        var app = Open("/personal/account");
        app.WaitForAssertion(() => app.FindComponent<InputFile>());

        // 9,000,000 bytes is over 8 MB whether that is read as 8,000,000 or 8,388,608 bytes, so
        // the upload is refused and nothing is stored.
        app.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[9_000_000], "big.png"));
        app.WaitForAssertion(() => Assert.Contains("Files cannot be more than 8mb", app.Markup));
        Assert.Empty(Data.Pictures);

        // The bytes are stored as given and compared byte for byte with what reaches
        // Data.Pictures.
        var png = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 1, 2, 3 };
        app.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(png, "me.png"));
        app.WaitForAssertion(() => Assert.Equal(png, Data.Pictures.Values.Single()));
        // The avatar's src ends with the stored picture's key.
        app.WaitForAssertion(() => Assert.EndsWith(Data.Pictures.Keys.Single().ToString(), app.Find(".mud-main-content .mud-avatar img").GetAttribute("src")));
    }

    [Fact]
    public async Task LinkShowsTheMembersDiscordNameAndSteamIdOrAsksToLinkThem()
    {
        await SignInMember(Ada);
        var app = Open("/link");
        // Ada's link heading shows the linked account name and her SteamID.
        app.WaitForAssertion(() => Assert.Contains("Your Discord Acccount ada#0001 is Linked to SteamID 76561198000000001", app.Find("h2").TextContent));

        await DisposeComponentsAsync();
        // Clearing Ben's DiscordName before he signs in makes the page ask him to link accounts.
        Data.Members.Single(m => m.SteamID == Ben).DiscordName = null;
        await SignInMember(Ben);
        app = Open("/link");
        app.WaitForAssertion(() => Assert.Contains("Link Your Steam and Discord Accounts", app.Find("h2").TextContent));
    }
}
