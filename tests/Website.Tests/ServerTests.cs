/*
 * Tests the staff servers page, the muting tool and the stash settings page against EU's seeded
 * data. The helpers take an element scope: Card returns the last grid item whose text has a server
 * name, Button and Field search within a card or dialog, and OpenDialog clicks a card button and
 * waits for the dialog. Server reads the stored ServerInfo by name from Data.Servers[EU], giving
 * null once it is gone. Each test acts through the UI, then asserts on that store and on the
 * markup.
 */
using AngleSharp.Dom;
using MudBlazor;
using Website.Client;
using Website.Shared.Models;
using static Website.Tests.PortalTests;

namespace Website.Tests;

/// <summary>
/// Runs in the Portal collection, apart from parallel tests.
/// </summary>
[Collection("Portal")]
public class ServerTests : ClientContext
{
    static IElement Button(IElement scope, string text) => scope.QuerySelectorAll("button").First(b => b.TextContent.Trim() == text);

    static IElement Card(IRenderedComponent<App> app, string name) => app.FindAll(".mud-grid-item").Last(c => c.TextContent.Contains(name));

    static IElement Field(IElement scope, string label) => scope.QuerySelectorAll(".mud-input-control").First(c => c.TextContent.Contains(label)).QuerySelector("input");

    /// <summary>
    /// SingleOrDefault gives null for a deleted server, which the delete test relies on.
    /// </summary>
    ServerInfo Server(string name) => Data.Servers[EU].SingleOrDefault(s => s.Name == name);

    async Task<IRenderedComponent<App>> OpenAs(string steamId, string url, string ready)
    {
        await SignInMember(steamId);
        var app = Open(url);
        app.WaitForAssertion(() => Assert.Contains(ready, app.Markup));
        return app;
    }

    /// <summary>
    /// The returned element is the dialog as first rendered; after a change re-renders it, tests
    /// look the dialog up again with app.Find.
    /// </summary>
    IElement OpenDialog(IRenderedComponent<App> app, string server, string button)
    {
        Button(Card(app, server), button).Click();
        app.WaitForAssertion(() => app.Find(".mud-dialog"));
        return app.Find(".mud-dialog");
    }

    [Fact]
    public async Task ServersShowACardPerServerWithStateAddressPopulationAndAntiTeamBadge()
    {
        var app = await OpenAs(Ada, "/staff/servers", "Server ID");
        // Newlines become spaces so the "." in the patterns below can match across lines.
        var text = app.FindAll(".mud-grid-item").Select(c => c.TextContent.Replace("\n", " ")).ToList();
        Assert.Equal(3, text.Count);
        // Cards show state, name, address, then players/max with queue and joining counts; the
        // second card shows no queue part and the third neither part.
        Assert.Matches("Connected.*EU Main 2x.*185.12.40.10:28015.*187/200 \\(12 queue\\) \\(3 joining\\).*eu-main", text[0]);
        Assert.Matches("Connected.*EU Vanilla Monthly.*90/150 \\(2 joining\\).*eu-monthly", text[1]);
        Assert.Matches("Disconnected.*EU Test.*0/50\\s+Server ID", text[2]);
        // Only the first server's anti-team badge has the success theme.
        Assert.Equal(new[] { "success", "error", "error" }, app.FindAll(".mud-main-content .mud-badge").Select(b => b.ClassList.Contains("mud-theme-success") ? "success" : "error"));
    }

    [Fact]
    public async Task UpdateStoresANewAddressAndPortButNotAnUnchangedOne()
    {
        var app = await OpenAs(Ada, "/staff/servers", "Server ID");
        var dialog = OpenDialog(app, "EU Test", "UPDATE");
        // Updating with nothing changed is refused with a message.
        Button(dialog, "Update").Click();
        app.WaitForAssertion(() => Assert.Contains("You have not changed any values.", app.Markup));

        Field(dialog, "Address").Change("185.12.40.99");
        Field(dialog, "Port").Change("28099");
        Button(app.Find(".mud-dialog"), "Update").Click();
        app.WaitForAssertion(() => Assert.Contains("185.12.40.99:28099", Card(app, "EU Test").TextContent));
        // Address and port are saved together and shown on the card as address:port.
        Assert.Equal(("185.12.40.99", 28099), (Server("EU Test").Address, Server("EU Test").Port));
    }

    [Fact]
    public async Task DeleteRemovesTheServerOnceConfirmed()
    {
        var app = await OpenAs(Ada, "/staff/servers", "Server ID");
        var dialog = OpenDialog(app, "EU Test", "DELETE");
        // Deleting needs confirmation; afterwards two cards remain and the stored server is gone.
        Assert.Contains("Are you sure you want to delete this server?", dialog.TextContent);
        Button(dialog, "Delete").Click();

        app.WaitForAssertion(() => Assert.Equal(2, app.FindAll(".mud-grid-item").Count));
        Assert.Null(Server("EU Test"));
    }

    [Fact]
    public async Task AntiTeamNeedsAGroupLimitAndStoresTheChosenConfig()
    {
        var app = await OpenAs(Ada, "/staff/servers", "Server ID");
        var dialog = OpenDialog(app, "EU Vanilla Monthly", "ANTI-TEAM");
        Button(dialog, "Save").Click();
        // Saving with the group limit left at 0 is refused.
        app.WaitForAssertion(() => Assert.Contains("Error: Group limit must be above 0!", app.Markup));

        dialog.QuerySelector(".mud-switch input").Change(true);
        Field(app.Find(".mud-dialog"), "Group Limit").Change("3");
        // The click goes to the element two levels above the Configs input to open its list.
        Field(app.Find(".mud-dialog"), "Configs").ParentElement.ParentElement.Click();
        app.WaitForAssertion(() => app.FindAll(".mud-popover-open .mud-list-item").Single(i => i.TextContent == "Relaxed").Click());
        Button(app.Find(".mud-dialog"), "Save").Click();

        app.WaitForAssertion(() => Assert.Contains("mud-theme-success", Card(app, "EU Vanilla Monthly").QuerySelector(".mud-badge").ClassList));
        var server = Server("EU Vanilla Monthly");
        // The stored config id is resolved through Data.Configurations[EU] to the chosen name.
        Assert.Equal((true, 3, "Relaxed"), (server.AntiteamEnabled, server.AntiteamGrouplimit, Data.Configurations[EU].AntiTeamConfigs.Single(c => c.Id == server.AntiteamConfig).ConfigName));
    }

    [Fact]
    public async Task OverridesAreStoredAndShownWhenReopened()
    {
        var app = await OpenAs(Ada, "/staff/servers", "Server ID");
        var dialog = OpenDialog(app, "EU Main 2x", "OVERRIDES");
        // The channel field is filled with Input rather than Change; DisableDemos is expected true
        // though only the farming switch is touched.
        dialog.QuerySelectorAll(".mud-switch").First(s => s.TextContent.Contains("Disable farming alerts")).QuerySelector("input").Change(true);
        Field(app.Find(".mud-dialog"), "teaming alerts will be sent").Input("998877665544332211");
        Button(app.Find(".mud-dialog"), "Save").Click();
        app.WaitForAssertion(() => Assert.Empty(app.FindAll(".mud-dialog")));

        var overrides = Server("EU Main 2x").Overrides;
        // The channel id 998877665544332211 fits a ulong.
        Assert.Equal((true, true, 998877665544332211UL), (overrides.DisableDemos, overrides.DisableFarmingAlerts, overrides.TeamAlertsChannelID));

        dialog = OpenDialog(app, "EU Main 2x", "OVERRIDES");
        // Reopening the dialog shows the saved channel id.
        Assert.Equal("998877665544332211", Field(dialog, "teaming alerts will be sent").GetAttribute("value"));
    }

    [Fact]
    public async Task MuteFormChecksItsFieldsStoresAValidMuteAndResets()
    {
        var app = await OpenAs(Ada, "/tools/muting", "Mute Reason");
        Button(app.Find(".mud-main-content"), "Mute").Click();
        // An empty form is refused, and notes are reported as required.
        app.WaitForAssertion(() => Assert.Contains("The form has invalid data!", app.Markup));
        Assert.Contains("Notes are required!", app.Markup);

        // "12345" fails the SteamID check.
        Field(app.Find(".mud-main-content"), "Input a steamID").Change("12345");
        app.WaitForAssertion(() => Assert.Contains("That is not a valid SteamID!", app.Markup));

        Field(app.Find(".mud-main-content"), "Input a steamID").Change("76561198044444444");
        Field(app.Find(".mud-main-content"), "Input your mute notes").Change("Spamming links");
        Field(app.Find(".mud-main-content"), "Choose a server").Click();
        app.WaitForAssertion(() => app.FindAll(".mud-popover-open .mud-list-item").Single(i => i.TextContent == "EU Main 2x").Click());
        // The last radio turns on the Custom reason input, which starts disabled.
        app.FindAll(".mud-radio input").Last().Click();
        IElement Reason() => app.FindAll(".mud-input-control").First(c => c.QuerySelector("label")?.TextContent == "Custom").QuerySelector("input");
        app.WaitForAssertion(() => Assert.False(Reason().HasAttribute("disabled")));
        Reason().Change("Muted for Spam");
        Button(app.Find(".mud-main-content"), "Mute").Click();

        app.WaitForAssertion(() => Assert.Contains("The mute has been saved.", app.Markup));
        Assert.Contains("76561198044444444 has been muted on EU Main 2x.", app.Markup);
        var mute = Data.Mutes[EU][0];
        // The new mute is expected at index 0; its embed's first field holds the SteamID and its
        // third the notes.
        Assert.Equal(("Muted for Spam", "76561198044444444", "Spamming links"), (mute.Embed.Title, mute.Embed.Fields[0].Value, mute.Embed.Fields[2].Value));
        app.WaitForAssertion(() => Assert.Contains("Muted for Spam", app.Find(".mud-list .mud-paper").TextContent));

        Button(app.Find(".mud-main-content"), "Reset").Click();
        // Reset clears the form, leaving the SteamID input with no value.
        app.WaitForAssertion(() => Assert.Null(Field(app.Find(".mud-main-content"), "Input a steamID").GetAttribute("value")));
    }

    [Fact]
    public async Task MuteListShowsWhoMutedAndOpensAMuteWhoseUnmuteEndsIt()
    {
        var app = await OpenAs(Ada, "/tools/muting", "Mute Reason");
        var entries = app.FindAll(".mud-list .mud-paper").Select(p => p.TextContent).ToList();
        // Each entry joins reason, SteamID and who muted, followed by "Expired" or who unmuted
        // where that applies.
        Assert.Equal(new[] { "Muted for Racism76561198011111111Muted by Ada", "Muted for Excessive Toxicity76561198022222222Muted by DanExpired",
            "Muted for Doxxing76561198033333333Muted by AdaUnmuted by Ada" }, entries);

        // SEARCH narrows the list to the chosen player's mutes; cleared, it lists them all again.
        var search = app.FindComponents<MudAutocomplete<string>>().Single(a => a.Instance.Label == "SEARCH");
        // The option is selected on the component inside InvokeAsync so it runs on the renderer's
        // dispatcher.
        await search.InvokeAsync(() => search.Instance.SelectOptionAsync("76561198022222222"));
        app.WaitForAssertion(() => Assert.Equal(entries[1], Assert.Single(app.FindAll(".mud-list .mud-paper")).TextContent));
        await search.Find("input").InputAsync("");
        app.WaitForAssertion(() => Assert.Equal(entries, app.FindAll(".mud-list .mud-paper").Select(p => p.TextContent)));

        // The first entry opens a dialog with its notes and end time.
        app.Find(".mud-list .mud-paper .mud-list-item").Click();
        app.WaitForAssertion(() => Assert.Contains("Slurs in global chat", app.Find(".mud-dialog").TextContent));
        Assert.Contains("2027-06-01 00:00 UTC", app.Find(".mud-dialog").TextContent);
        Button(app.Find(".mud-dialog"), "Unmute").Click();

        app.WaitForAssertion(() => Assert.Contains("Player has been unmuted!", app.Markup));
        // Unmuting clears ExpireTime, and the entry gains "Unmuted by Ada".
        Assert.Null(Data.Mutes[EU][0].ExpireTime);
        app.WaitForAssertion(() => Assert.Equal("Muted for Racism76561198011111111Muted by AdaUnmuted by Ada", app.Find(".mud-list .mud-paper").TextContent));
    }

    [Fact]
    public async Task StashSettingsRenderForAMemberOfAnOrganisationAndSendOthersToOrganizations()
    {
        var app = await OpenAs(Ada, "/management/stashsettings", "Proxy Settings");
        // A member of an organisation sees the settings page with its item image.
        Assert.Equal("content/items180/wood.png", app.Find(".mud-main-content .mud-container img").GetAttribute("src"));

        await DisposeComponentsAsync();
        // This member has no organisation, so the page redirects to organisations with an
        // explanation.
        await SignInMember("76561198000000005");
        app = Open("/management/stashsettings");
        app.WaitForAssertion(() => Assert.EndsWith("/personal/organizations", Nav.Uri));
        Assert.Contains("You must create or join an org to access that page!", app.Markup);
    }
}
