/*
 * Drives the organisations page and the staff permission page through a rendered App, signing in
 * as seeded members, clicking MudBlazor buttons and dialogs, then checking both the markup and the
 * Data store the pages write to. The helpers find elements by visible text: Button and Card narrow
 * a search to one card or dialog, Type fills the input whose control shows a label, and Zones and
 * Drag read and move members across the permission page's drop zones. Each test opens its App
 * through OpenAs, which waits for a marker string, and some dispose the rendered components before
 * signing in as a second member.
 */
using AngleSharp.Dom;
using Website.Client;
using static Website.Tests.PortalTests;

namespace Website.Tests;

/// <summary>
/// Joins the Portal collection that PortalTests defines with parallelization disabled, so these
/// tests never run at the same time as the other portal tests.
/// </summary>
[Collection("Portal")]
public class OrganizationTests : ClientContext
{
    /// <summary>
    /// Further seeded SteamIDs beside Ada and Ben, which come from PortalTests through the using
    /// static import; Eve's ID is the one ServerTests shows belonging to no organisation.
    /// </summary>
    const string Cara = "76561198000000003", Dan = "76561198000000004", Eve = "76561198000000005";

    /// <summary>
    /// With within given only its buttons are searched, otherwise the whole App; text must match
    /// exactly after trimming, and First throws when nothing matches, which is why calls made while
    /// a dialog is opening sit inside WaitForAssertion.
    /// </summary>
    static IElement Button(IRenderedComponent<App> app, string text, IElement within = null)
        => (within?.QuerySelectorAll("button") ?? app.FindAll("button")).First(b => b.TextContent.Trim() == text);

    /// <summary>
    /// StartsWith lets a bare name match a header that joins name and subscription, such as "Galium
    /// Rust EU | Pro 30$"; when several papers match, the last in document order is taken.
    /// </summary>
    static IElement Card(IRenderedComponent<App> app, string name)
        => app.FindAll(".mud-paper").Last(p => p.QuerySelector("h4")?.TextContent.StartsWith(name) == true);

    /// <summary>
    /// Signs in before opening the route so the page renders for that member, then blocks until
    /// ready appears in the markup, so callers can assert at once without their own wait.
    /// </summary>
    async Task<IRenderedComponent<App>> OpenAs(string steamId, string url, string ready)
    {
        await SignInMember(steamId);
        var app = Open(url);
        app.WaitForAssertion(() => Assert.Contains(ready, app.Markup));
        return app;
    }

    /// <summary>
    /// Single throws unless exactly one control in scope contains the label, so labels must be
    /// unique within the scope; Change raises the input's change event with the new value.
    /// </summary>
    static void Type(IElement scope, string label, string value)
        => scope.QuerySelectorAll(".mud-input-control").Single(c => c.TextContent.Contains(label)).QuerySelector("input").Change(value);

    [Fact]
    public async Task OrganizationsShowACardPerOrganisationWithSubscriptionAndDailyAlerts()
    {
        // EU's header carries its plan and Nordic's reads "Beta Testing", in that order.
        var app = await OpenAs(Ada, "/personal/organizations", "Alerts (Last 7 days)");
        Assert.Equal(new[] { "Galium Rust EU | Pro 30$", "Nordic Wipe Network | Beta Testing" }, app.FindAll("h4").Select(h => h.TextContent));
        var table = Card(app, "Galium Rust EU").QuerySelector("table");
        // The first header is empty because the first column of each row holds the date rather
        // than an alert count.
        Assert.Equal(new[] { "", "Cheating Alerts", "Toxicity Alerts", "Teaming Alerts", "Reports Alerts" }, table.QuerySelectorAll("th").Select(t => t.TextContent));
        // Row 0 is the header row, so row 1 is the first day: date "Dec 03", then 3, 5, 1 and 2
        // alerts in the header order.
        Assert.Equal(new[] { "Dec 03", "3", "5", "1", "2" }, table.QuerySelectorAll("tr")[1].Children.Select(t => t.TextContent));
    }

    [Fact]
    public async Task CreateNewAddsAnOrganisationOwnedByItsCreator()
    {
        var app = await OpenAs(Ada, "/personal/organizations", "Alerts (Last 7 days)");
        Button(app, "Create New").Click();
        // A first Create with the name empty is refused with an error, and the dialog stays open,
        // so it is reused below.
        app.WaitForAssertion(() => Button(app, "Create", app.Find(".mud-dialog")).Click());
        app.WaitForAssertion(() => Assert.Contains("Error: You must enter a name for the organization!", app.Markup));

        Type(app.Find(".mud-dialog"), "Name", "Rust Union");
        Button(app, "Create", app.Find(".mud-dialog")).Click();

        // The new organisation's card comes last and, with no plan yet, reads "No active
        // subscription".
        app.WaitForAssertion(() => Assert.Equal("Rust Union | No active subscription", app.FindAll("h4").Last().TextContent));
        Assert.Equal(Ada, Data.Organizations.Single(o => o.name == "Rust Union").owner);
        // The creator's card offers DELETE, which owners get where other members see LEAVE, as the
        // Nordic card shows in the next test.
        Assert.Equal("DELETE", Button(app, "DELETE", Card(app, "Rust Union")).TextContent);
    }

    [Fact]
    public async Task EditStoresTheNameAndIsOnlyOpenToManagers()
    {
        var app = await OpenAs(Ada, "/personal/organizations", "Alerts (Last 7 days)");
        Button(app, "EDIT", Card(app, "Galium Rust EU")).Click();
        // The edit dialog opens prefilled with the current name.
        app.WaitForAssertion(() => Assert.Equal("Galium Rust EU", app.Find(".mud-dialog input").GetAttribute("value")));
        Type(app.Find(".mud-dialog"), "Name", "Galium Rust Europe");
        Button(app, "Save", app.Find(".mud-dialog")).Click();

        // Find returns the first h4, which is EU's card.
        app.WaitForAssertion(() => Assert.Contains("Galium Rust Europe | Pro 30$", app.Find("h4").TextContent));
        Assert.Equal("Galium Rust Europe", Data.Organizations.Single(o => o.id == EU).name);

        // Components are disposed before Ben signs in; Ben is not a manager, so EDIT and the link
        // button are rendered disabled.
        await DisposeComponentsAsync();
        app = await OpenAs(Ben, "/personal/organizations", "Alerts (Last 7 days)");
        Assert.True(Button(app, "EDIT").HasAttribute("disabled"));
        Assert.True(Button(app, "Battlemetrics Linked").HasAttribute("disabled"));
    }

    [Fact]
    public async Task MemberLeavesAndOwnerDeletesAnOrganisation()
    {
        var app = await OpenAs(Ada, "/personal/organizations", "Alerts (Last 7 days)");
        // Ada is a plain member of Nordic, so its card offers LEAVE, which needs a second click in
        // the confirm dialog.
        Button(app, "LEAVE", Card(app, "Nordic Wipe Network")).Click();
        app.WaitForAssertion(() => Button(app, "Leave", app.Find(".mud-dialog")).Click());
        app.WaitForAssertion(() => Assert.Single(app.FindAll("h4")));
        // Leaving removes only Ada's membership; the organisation itself remains for its other
        // members.
        Assert.Null(Data.Membership(Nordic, Ada));
        Assert.Contains(Data.Organizations, o => o.id == Nordic);

        // As owner of EU, Ada may delete it; once both cards are gone no h4 is left.
        Button(app, "DELETE", Card(app, "Galium Rust EU")).Click();
        app.WaitForAssertion(() => Button(app, "Delete", app.Find(".mud-dialog")).Click());
        app.WaitForAssertion(() => Assert.Empty(app.FindAll("h4")));
        Assert.DoesNotContain(Data.Organizations, o => o.id == EU);
        // Deleting cascades: a member whose active organisation was EU is reset to Guid.Empty, and
        // EU's pending invites are removed.
        Assert.Equal(Guid.Empty, Data.Members.Single(m => m.SteamID == Ben).CurrentOrg);
        Assert.DoesNotContain(Data.Invites, i => i.OrgID == EU);
    }

    [Fact]
    public async Task ReceivedInvitesAreAcceptedOrDeclined()
    {
        // Ben holds an invite to Nordic from Cara; accepting it adds Nordic as Ben's second card
        // with the membership place "Moderator".
        var app = await OpenAs(Ben, "/personal/organizations", "Alerts (Last 7 days)");
        Button(app, "Invites").Click();
        app.WaitForAssertion(() => Assert.Contains("Invited by Cara", app.Find(".mud-dialog").TextContent));
        Button(app, "Accept", app.Find(".mud-dialog")).Click();
        app.WaitForAssertion(() => Assert.Equal(2, app.FindAll("h4").Count));
        Assert.Equal("Moderator", Data.Membership(Nordic, Ben).Place);
        // The dialog stays open after accepting and shows its empty state.
        Assert.Contains("You have no pending invites", app.Find(".mud-dialog").TextContent);

        await DisposeComponentsAsync();
        // Eve belongs to no organisation, so no alerts table renders and "Create New" is awaited
        // instead.
        app = await OpenAs(Eve, "/personal/organizations", "Create New");
        Button(app, "Invites").Click();
        app.WaitForAssertion(() => Button(app, "Decline", app.Find(".mud-dialog")).Click());
        app.WaitForAssertion(() => Assert.Contains("You have no pending invites", app.Find(".mud-dialog").TextContent));
        // Declining removes Eve's invite without adding any membership.
        Assert.Empty(Data.Invites.Where(i => i.PlayerSteamID == Eve));
        Assert.Null(Data.Membership(EU, Eve));
    }

    [Fact]
    public async Task BattlemetricsDialogLinksTheChosenOrganisationOrSaysThereIsNone()
    {
        var app = await OpenAs(Ada, "/personal/organizations", "Alerts (Last 7 days)");
        // Nordic has nothing to link, so the dialog reports that no orgs were found and is
        // cancelled.
        Button(app, "Battlemetrics Linked", Card(app, "Nordic Wipe Network")).Click();
        app.WaitForAssertion(() => Assert.Contains("Could not find any orgs", app.Find(".mud-dialog").TextContent));
        Button(app, "Cancel", app.Find(".mud-dialog")).Click();

        Button(app, "Battlemetrics Linked", Card(app, "Galium Rust EU")).Click();
        // Clicking the select opens its popover; the entry is chosen from the open list and saved.
        app.WaitForAssertion(() => app.Find(".mud-dialog .mud-input-control").Click());
        app.WaitForAssertion(() => app.FindAll(".mud-popover-open .mud-list-item").Single(i => i.TextContent == "Galium EU Staging").Click());
        Button(app, "Save", app.Find(".mud-dialog")).Click();

        // The chosen entry's id, 4822, is stored on EU, and EU's card badge switches to the
        // success theme.
        app.WaitForAssertion(() => Assert.Equal(4822, Data.Organizations.Single(o => o.id == EU).bm_id));
        app.WaitForAssertion(() => Assert.Contains("mud-theme-success", Card(app, "Galium Rust EU").QuerySelector(".mud-badge").ClassList));
    }

    /// <summary>
    /// One string per drop zone in page order, made of its members' h5 names joined by spaces; an
    /// empty zone gives "". Zone 0 is Owner and zone 1 Management, as the tests below show.
    /// </summary>
    static string[] Zones(IRenderedComponent<App> app)
        => app.FindAll(".mud-drop-zone").Select(z => string.Join(" ", z.QuerySelectorAll("h5").Select(h => h.TextContent))).ToArray();

    /// <summary>
    /// Starts a drag on the single drop item naming who, then drops it on the zone at that index.
    /// </summary>
    static void Drag(IRenderedComponent<App> app, string who, int zone)
    {
        app.FindAll(".mud-drop-item").Single(i => i.TextContent.Contains(who)).DragStart();
        app.FindAll(".mud-drop-zone")[zone].Drop();
    }

    [Fact]
    public async Task PermissionZonesMoveMembersButNotTheOwner()
    {
        var app = await OpenAs(Ada, "/staff/permission", "Remove User");
        // At the start Ada is in zone 0, zone 1 is empty, Dan is in zone 2 and Ben in zone 3.
        Assert.Equal(new[] { "Ada", "", "Dan", "Ben" }, Zones(app));

        // Dropping Ben on zone 1 stores the place "Management".
        Drag(app, "Ben", 1);
        app.WaitForAssertion(() => Assert.Equal(new[] { "Ada", "Ben", "Dan", "" }, Zones(app)));
        Assert.Equal("Management", Data.Membership(EU, Ben).Place);

        // The owner cannot be dragged: the zones stay put and Ada keeps the place "Owner".
        Drag(app, "Ada", 2);
        app.WaitForAssertion(() => Assert.Equal(new[] { "Ada", "Ben", "Dan", "" }, Zones(app)));
        Assert.Equal("Owner", Data.Membership(EU, Ada).Place);

        // Dropping Dan on the Owner zone is refused with an error and the zones are left as they
        // were.
        Drag(app, "Dan", 0);
        app.WaitForAssertion(() => Assert.Contains("Error: Dan cannot be moved to Owner!", app.Markup));
        Assert.Equal(new[] { "Ada", "Ben", "Dan", "" }, Zones(app));
    }

    [Fact]
    public async Task PermissionInvitesDialogCancelsAPendingInvite()
    {
        var app = await OpenAs(Ada, "/staff/permission", "Remove User");
        // EU's one pending invite was made by Ada; cancelling it removes it from Data.Invites.
        Button(app, "Invites").Click();
        app.WaitForAssertion(() => Assert.Contains("Invited by Ada", app.Find(".mud-dialog").TextContent));
        Button(app, "Cancel", app.Find(".mud-dialog")).Click();

        app.WaitForAssertion(() => Assert.DoesNotContain(Data.Invites, i => i.OrgID == EU));
        // The dialog stays open and no longer lists the invited member.
        Assert.DoesNotContain("Eve", app.Find(".mud-dialog").TextContent);
    }

    [Fact]
    public async Task InviteUserCreatesAnInviteTheInvitedMemberSees()
    {
        var app = await OpenAs(Ada, "/staff/permission", "Remove User");
        Button(app, "Invite User").Click();
        // Typing waits on the dialog rendering; Ben is already in EU, so the invite is refused and
        // the dialog stays open for a second try.
        app.WaitForAssertion(() => Type(app.Find(".mud-dialog"), "SteamID64", Ben));
        Button(app, "Invite", app.Find(".mud-dialog")).Click();
        app.WaitForAssertion(() => Assert.Contains("Error: That user is already in the org or invited!", app.Markup));

        Type(app.Find(".mud-dialog"), "SteamID64", Cara);
        Button(app, "Invite", app.Find(".mud-dialog")).Click();
        // A valid invite closes the dialog and records the inviting manager's name on the invite.
        app.WaitForAssertion(() => Assert.Empty(app.FindAll(".mud-dialog")));
        Assert.Contains(Data.Invites, i => i.OrgID == EU && i.PlayerSteamID == Cara && i.Manager == "Ada");

        await DisposeComponentsAsync();
        app = await OpenAs(Cara, "/personal/organizations", "Alerts (Last 7 days)");
        // Signed in, Cara sees the pending invite counted on the badge.
        Assert.Equal("1", app.Find(".mud-badge-root .mud-badge").TextContent.Trim());
    }

    [Fact]
    public async Task RemoveUserNeedsAMemberOtherThanTheOwner()
    {
        var app = await OpenAs(Ada, "/staff/permission", "Remove User");
        Button(app, "Remove User").Click();
        // Confirming with no user chosen is refused with an error.
        app.WaitForAssertion(() => Button(app, "Confirm", app.Find(".mud-dialog")).Click());
        app.WaitForAssertion(() => Assert.Contains("Error: You have not selected a user to remove!", app.Markup));

        // Opens the user select, picks the first entry whose text starts with name, then confirms.
        void Choose(string name)
        {
            app.Find(".mud-dialog .mud-input-control").Click();
            app.WaitForAssertion(() => app.FindAll(".mud-popover-open .mud-list-item").First(i => i.TextContent.StartsWith(name)).Click());
            Button(app, "Confirm", app.Find(".mud-dialog")).Click();
        }
        Choose("Ada");
        // The owner cannot be removed, so Ada's membership stays.
        app.WaitForAssertion(() => Assert.Contains("Error: You cannot remove the owner from the org!", app.Markup));
        Assert.NotNull(Data.Membership(EU, Ada));

        Choose("Dan");
        // Removing Dan empties zone 2 and deletes his membership.
        app.WaitForAssertion(() => Assert.Equal(new[] { "Ada", "", "", "Ben" }, Zones(app)));
        Assert.Null(Data.Membership(EU, Dan));
    }
}
