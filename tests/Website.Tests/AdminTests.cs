/*
 * Drives the admin pages after signing in as the seeded admin: the user list with its search,
 * lock, password reset, delete, edit and create actions, the bulk upload of users from a
 * tab-separated text file, and the front page and brand page editors. Each test works the rendered
 * elements, answers confirmation dialogs through ClickYes, and reads results from the ".list"
 * messages and the dialogs. It then checks the stub's Data directly, or tries a sign-in through
 * the login API, so that a page change is known to have reached the server.
 */
using System.Net.Http.Json;
using System.Reflection;
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components.Forms;
using Website.Client;
using Website.Shared;

namespace Website.Tests;

public class AdminTests : ClientContext
{
    /// <summary>
    /// Signs in before opening the page, so the page renders with the admin's session from its
    /// first render.
    /// </summary>
    private async Task<IRenderedComponent<App>> OpenAsAdmin(string url)
    {
        await SignIn("admin@cyralor.example", "Admin#2026");
        return Open(url);
    }

    /// <summary>
    /// Takes the first table row whose text contains the fragment, so the fragment must pick out
    /// the intended row. First throws if no row has it.
    /// </summary>
    private static IElement Row(IRenderedComponent<App> app, string text) => app.FindAll("tbody tr").First(r => r.TextContent.Contains(text));

    /// <summary>
    /// Waits until the dialog shows the expected title, then clicks its yes button once.
    /// </summary>
    private static void ClickYes(IRenderedComponent<App> app, string title)
    {
        app.WaitForAssertion(() => Assert.Contains(title, app.Find(".dialog").TextContent));
        app.Find("#yes-btn").Click();
    }

    /// <summary>
    /// Returns the whole login response rather than a bool, so tests can read LockedOut as well as
    /// Success. The client comes from Server, apart from the rendered app.
    /// </summary>
    private async Task<LoginResponse> TryLogin(string email, string pass)
    {
        var response = await Server.CreateClient().PostAsJsonAsync("api/auth/login", new Credentials { Email = email, Pass = pass });
        return await response.Content.ReadFromJsonAsync<LoginResponse>();
    }

    /// <summary>
    /// Unlike the account tests' Type, this takes every input in the page, read-only ones included,
    /// in document order. On the edit form 0 is the first name, 2 the e-mail and 3 the phone; on
    /// the create form 0 to 3 are first name, last name, e-mail and the repeated e-mail.
    /// </summary>
    private static IElement[] Inputs(IRenderedComponent<App> app) => app.FindAll(".page-full input").ToArray();

    [Fact]
    public async Task ManageUsersListsEveryUserAndTheSearchNarrowsTheList()
    {
        var app = await OpenAsAdmin("/admin/manage-users");
        // The row count is compared with the stub's user count, so every user must appear.
        app.WaitForAssertion(() => Assert.Equal(Data.Users.Count, app.FindAll("tbody tr").Count));
        // The first seven cells of the trade user's row, in column order.
        Assert.Equal(new[] { "BIK001", "Bikes of Bristol", "Tom Trader", "TradeUser", "trade@cyralor.example", "", "Yes" },
            Row(app, "trade@").QuerySelectorAll("td").Take(7).Select(td => td.TextContent));

        // The search runs on a debounce timer, whose re-render bUnit does not take: once it has narrowed the page's list,
        // the next input event shows its result.
        app.Find("input[placeholder='Search users...']").Input("bristol bea");
        // Reads the page's private "filtered" list by reflection. If the field is renamed,
        // GetField returns null and the GetValue call throws.
        var page = app.FindComponent<Website.Client.Pages.Admin.ManageUsers>().Instance;
        var filtered = page.GetType().GetField("filtered", BindingFlags.NonPublic | BindingFlags.Instance);
        await PollUntil(() => ((List<ClientUser>)filtered.GetValue(page)).Count == 1);
        // The same text is entered again only to raise the input event that renders the narrowed
        // list.
        app.Find("input[placeholder='Search users...']").Input("bristol bea");
        // The fifth cell (index 4) is the e-mail column, as in the row checked above.
        app.WaitForAssertion(() => Assert.Equal("browser@cyralor.example", Assert.Single(app.FindAll("tbody tr")).QuerySelectorAll("td")[4].TextContent));
    }

    [Fact]
    public async Task LockStopsTheUserSigningInAndUnlockLetsThemBackIn()
    {
        var app = await OpenAsAdmin("/admin/manage-users");
        // The click sits inside WaitForAssertion, so it is retried until the row and its icon have
        // rendered.
        app.WaitForAssertion(() => Row(app, "browser@").QuerySelector("svg[aria-label=Lock]").Click());
        ClickYes(app, "This will lock the browser@cyralor.example.");

        app.WaitForAssertion(() => Assert.Contains("locked-row", Row(app, "browser@").ClassName));
        app.WaitForAssertion(() => Assert.Contains("Account browser@cyralor.example has been locked", app.Find(".list").TextContent));
        // The login response reports the lock through LockedOut, not just a failed sign-in.
        Assert.True((await TryLogin("browser@cyralor.example", "Browse#2026")).LockedOut);

        Row(app, "browser@").QuerySelector("svg[aria-label=Unlock]").Click();
        ClickYes(app, "Unlock User");
        app.WaitForAssertion(() => Assert.DoesNotContain("locked-row", Row(app, "browser@").ClassName));
        app.WaitForAssertion(() => Assert.Contains("Account browser@cyralor.example has been unlocked", app.Find(".list").TextContent));
        // The same credentials work again once the user is unlocked.
        Assert.True((await TryLogin("browser@cyralor.example", "Browse#2026")).Success);
    }

    [Fact]
    public async Task ResetPasswordSendsTheLinkAndDeleteRemovesTheUser()
    {
        var app = await OpenAsAdmin("/admin/manage-users");
        app.WaitForAssertion(() => Row(app, "trade@").QuerySelector("svg[aria-label='Reset Password']").Click());
        ClickYes(app, "Send password reset link to trade@cyralor.example?");
        app.WaitForAssertion(() => Assert.Contains("The password reset email has been succesfully sent", app.Find(".list").TextContent));
        // The reset leaves a token with purpose "reset" for the user in the stub's data.
        Assert.Contains(Data.Tokens, t => t.UserId == "u-trade" && t.Purpose == "reset");

        Row(app, "trade@").QuerySelector("svg[aria-label=Delete]").Click();
        ClickYes(app, "Delete User");
        // Data.Users has already lost the user here, so the row count is matched to the shrunken
        // list rather than a fixed number.
        app.WaitForAssertion(() => Assert.Equal(Data.Users.Count, app.FindAll("tbody tr").Count));
        app.WaitForAssertion(() => Assert.Contains("Account: trade@cyralor.example has been deleted", app.Find(".list").TextContent));
        Assert.DoesNotContain(Data.Users, u => u.Id == "u-trade");
        // The deleted account can no longer sign in.
        Assert.False((await TryLogin("trade@cyralor.example", "Trade#2026")).Success);
    }

    [Fact]
    public async Task EditUserValidatesPicksASageAccountAndSavesTheChanges()
    {
        var app = await OpenAsAdmin("/admin/manage-users");
        app.WaitForAssertion(() => Row(app, "browser@").QuerySelector("svg[aria-label=Edit]").Click());
        // Waits until the form holds the user's current first name before editing it.
        app.WaitForAssertion(() => Assert.Equal("Bea", Inputs(app)[0].GetAttribute("value")));
        // A lambda, so that each call finds the button in the markup as it is then.
        var save = () => app.FindAll("button").First(b => b.TextContent == "Save Changes");

        Inputs(app)[0].Input("");
        // "01x" is not accepted as a phone number; together with the empty first name, it disables
        // Save Changes.
        Inputs(app)[3].Input("01x");
        app.WaitForAssertion(() =>
        {
            Assert.Contains("First name is required", app.Markup);
            Assert.Contains("Phone number is not valid", app.Markup);
            Assert.True(save().HasAttribute("disabled"));
        });
        Inputs(app)[0].Input("Beatrice");
        Inputs(app)[3].Input("+44 117 496 0000");
        app.WaitForAssertion(() => Assert.False(save().HasAttribute("disabled")));

        // The Sage account is chosen in a dialog: a row is picked first, and Select then puts its
        // code into the account field.
        app.FindAll("button").First(b => b.TextContent == "Choose Sage Account").Click();
        app.WaitForAssertion(() => app.FindAll(".dialog tbody tr").First(r => r.TextContent.Contains("PRO001")).Click());
        app.FindAll(".dialog button").First(b => b.TextContent == "Select").Click();
        app.WaitForAssertion(() => Assert.Contains("PRO001", app.Find(".account-field").TextContent));
        app.Find(".page-full select").Change("TradeUser");
        // The page's only checkbox is unticked; the saved user's EmailConfirmed is checked as
        // false below.
        app.Find(".page-full input[type=checkbox]").Change(false);

        // An e-mail another user has is refused, with the page's own message.
        Inputs(app)[2].Input("admin@cyralor.example");
        save().Click();
        app.WaitForAssertion(() => Assert.Contains("An error occurred when updating the user", app.Find(".list").TextContent));

        Inputs(app)[2].Input("bea@bikes.example");
        save().Click();
        // A successful save returns to the user list.
        app.WaitForAssertion(() => Assert.EndsWith("/admin/manage-users", Nav.Uri));
        var user = Data.Users.Single(u => u.Id == "u-browser");
        Assert.Equal(("Beatrice", "bea@bikes.example", "+44 117 496 0000", "PRO001", false), (user.FirstName, user.Email, user.Phone, user.SageAccount, user.EmailConfirmed));
        // The roles are replaced by the one chosen in the select, not added to.
        Assert.Equal(new[] { "TradeUser" }, user.Roles);
    }

    [Fact]
    public async Task CreateNewUserChecksTheFormAndCreatesAnInvitedUser()
    {
        var app = await OpenAsAdmin("/admin/manage-users");
        app.WaitForAssertion(() => app.FindAll("button").First(b => b.TextContent == "Create New User").Click());
        app.WaitForAssertion(() => Assert.Contains("Create User", app.Find("h1").TextContent));
        // Single throws unless the create page has exactly one button in its main area.
        var create = () => app.FindAll(".page-full button").Single();
        Assert.True(create().HasAttribute("disabled"));

        Inputs(app)[0].Input("Nina");
        Inputs(app)[1].Input("New");
        Inputs(app)[2].Input("admin@cyralor.example");
        // The repeat differs from the e-mail by its last letters, which gives the match message
        // and keeps Create disabled.
        Inputs(app)[3].Input("admin@cyralor.exampel");
        app.WaitForAssertion(() => Assert.Contains("Emails must match", app.Markup));
        Assert.True(create().HasAttribute("disabled"));

        // The form is valid, but the stub already has a user with this e-mail.
        Inputs(app)[3].Input("admin@cyralor.example");
        create().Click();
        app.WaitForAssertion(() => Assert.Contains("An error occurred when creating the user", app.Find(".list").TextContent));

        // Both e-mail fields must change together, or the match check disables the button again.
        Inputs(app)[2].Input("nina@bikes.example");
        Inputs(app)[3].Input("nina@bikes.example");
        create().Click();
        // After creation the new user is listed with the address given.
        app.WaitForAssertion(() => Assert.Contains("nina@bikes.example", Row(app, "Nina New").TextContent));
        var user = Data.UserByEmail("nina@bikes.example");
        // The new user starts with an unconfirmed e-mail and gets an invite token instead of a
        // password.
        Assert.False(user.EmailConfirmed);
        Assert.Contains(Data.Tokens, t => t.UserId == user.Id && t.Purpose == "invite");
    }

    [Fact]
    public async Task UploadUsersLoadsATabSeparatedFileAndListsTheRowsNotCreated()
    {
        var app = await OpenAsAdmin("/admin/upload-users");
        app.WaitForAssertion(() => app.FindComponent<InputFile>());
        // Three tab-separated lines with the user name in the second field and the e-mail in the
        // fourth. The second line's e-mail field is the text "null", and the third reuses the
        // admin's address.
        var rows = "1\tu1\t\tsam@bikes.example\tBIK001\tSam\tSpoke\t\t\r\n2\tu2\t\tnull\tBIK001\tNo\tMail\t\t\r\n3\tu3\t\tadmin@cyralor.example\tCYR001\tDup\tLicate\t\t";

        // Only a .txt file is read.
        app.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText(rows, "users.csv"));
        // The same content under a .csv name leaves the page without a loaded count.
        Assert.DoesNotContain("users loaded", app.Markup);

        app.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText(rows, "users.txt"));
        app.WaitForAssertion(() => Assert.Contains("2 users loaded.", app.Markup));

        app.FindAll("button").First(b => b.TextContent == "Submit").Click();
        app.WaitForAssertion(() => Assert.Contains("All done. The following users could not be created:", app.Markup));
        // The second column of the result table names the lines that failed, here u2 and u3.
        Assert.Equal(new[] { "u2", "u3" }, app.FindAll("tbody tr").Select(r => r.QuerySelectorAll("td")[1].TextContent));
        // The user from the first line is created with the account code from its fifth field.
        Assert.Equal("BIK001", Data.UserByEmail("sam@bikes.example").SageAccount);
    }

    [Fact]
    public async Task FrontPageEditorSavesEachChangedTextAndTheHomePageShowsIt()
    {
        var app = await OpenAsAdmin("/admin/front-page-grid");
        // The first textarea starts with the seeded intro text.
        app.WaitForAssertion(() => Assert.Contains("Welcome to Cyralor B2B", app.FindAll("textarea")[0].GetAttribute("value")));
        var saves = () => app.FindAll(".page button");
        // Each save button stays disabled until its own textarea changes.
        Assert.All(saves(), b => Assert.True(b.HasAttribute("disabled")));

        app.FindAll("textarea")[0].Input("<p>Spring trade days</p>");
        app.WaitForAssertion(() => Assert.False(saves()[0].HasAttribute("disabled")));
        // Changing the intro enables only its own save; the grid's stays disabled.
        Assert.True(saves()[1].HasAttribute("disabled"));
        saves()[0].Click();
        app.WaitForAssertion(() => Assert.Contains("Intro text updated", app.Find(".list").TextContent));
        // Once saved, the intro's button is disabled again.
        app.WaitForAssertion(() => Assert.True(saves()[0].HasAttribute("disabled")));

        app.FindAll("textarea")[1].Input("<div>Pedalon grid</div>");
        saves()[1].Click();
        app.WaitForAssertion(() => Assert.Contains("Grid data updated", app.Find(".list").TextContent));

        Nav.NavigateTo("/");
        // The intro is read through InnerHtml, so the saved HTML must reach the home page as
        // markup.
        app.WaitForAssertion(() => Assert.Contains("Spring trade days", app.Find(".intro").InnerHtml));
        Assert.Contains("Pedalon grid", app.Markup);
    }

    [Fact]
    public async Task BrandPageEditorSavesANewPageDeletesOneAndUploadsImages()
    {
        var app = await OpenAsAdmin("/admin/edit-brands");
        // Two saved brand pages plus a third row for a brand that has no page yet.
        app.WaitForAssertion(() => Assert.Equal(3, app.FindAll("tbody tr").Count));
        var newRow = app.FindAll("tbody tr")[2];
        Assert.Equal("Pedalon", newRow.QuerySelector("option[selected]").TextContent);
        // The new row starts with a heading made from the brand name as its HTML.
        Assert.Equal("<h1>Pedalon</h1>", app.Find(".detail-display textarea").GetAttribute("value"));

        // Each render makes the rows' handlers anew: find and fire them on the renderer's thread, between its renders.
        await app.InvokeAsync(() =>
        {
            app.Find(".detail-display textarea").Change("<h1>Pedalon</h1><p>Trail bikes</p>");
            // The third row's second checkbox is the deals flag and its second button is save, as
            // the saved values below show.
            app.FindAll("tbody tr")[2].QuerySelectorAll("input[type=checkbox]")[1].Change(false);
            app.FindAll("tbody tr")[2].QuerySelectorAll("button")[1].Click();
        });
        // Pedalon has no page in Data until this save.
        app.WaitForAssertion(() => Assert.Contains(Data.BrandPages, p => p.Brand == "Pedalon"));
        var saved = Data.BrandPages.Single(p => p.Brand == "Pedalon");
        // Only ShowDeals was cleared; the other two flags keep their starting true.
        Assert.Equal(("<h1>Pedalon</h1><p>Trail bikes</p>", true, false, true), (saved.Html, saved.ShowLatest, saved.ShowDeals, saved.ShowPopular));
        // The row's save button is hidden once its page is saved.
        app.WaitForAssertion(() => Assert.Contains("hidden", app.FindAll("tbody tr")[2].QuerySelectorAll("button")[1].ClassName));

        // The first row's first button deletes Velora's page, and Trekline then moves up to the
        // first row.
        await app.InvokeAsync(() => app.FindAll("tbody tr")[0].QuerySelector("button").Click());
        app.WaitForAssertion(() => Assert.DoesNotContain(Data.BrandPages, p => p.Brand == "Velora"));
        app.WaitForAssertion(() => Assert.Equal("Trekline", app.FindAll("tbody tr")[0].QuerySelector("option[selected]").TextContent));

        app.FindComponent<InputFile>().UploadFiles(
            InputFileContent.CreateFromBinary(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, "logo.png", contentType: "image/png"),
            InputFileContent.CreateFromBinary(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, "banner.jpg", contentType: "image/jpeg"));
        app.WaitForAssertion(() => Assert.Contains("Upload Complete", app.Find(".dialog").TextContent));
        Assert.Equal(new[] { "logo.png", "banner.jpg" }, app.FindAll(".dialog .upload-results tbody tr").Select(r => r.QuerySelector("td").TextContent));
        // The stored image has the uploaded four bytes.
        Assert.Equal(4, Data.BrandImages["logo.png"].Length);

        // A file too large to read is taken again once it can be read; an upload the server refuses shows its failure.
        var upload = (int size, string name) => app.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[size], name, contentType: "image/png"));
        // 5 * 1024 * 1024 + 1 = 5,242,881 bytes, one byte over 5 MiB; this upload ends on the
        // CantCopy message.
        upload(5 * 1024 * 1024 + 1, "hero.png");
        app.WaitForAssertion(() => Assert.Contains("CantCopy", app.Find(".dialog").TextContent));
        upload(4, "hero.png");
        app.WaitForAssertion(() => Assert.True(Data.BrandImages.ContainsKey("hero.png")));
        // Clearing the admin's roles in the stub's data while the session stays open makes the
        // server refuse the next upload.
        Data.UserByEmail("admin@cyralor.example").Roles.Clear();
        upload(4, "badge.png");
        app.WaitForAssertion(() => Assert.Contains("Cannot upload files", app.Markup));
    }
}
