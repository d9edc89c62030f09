using System.Reflection;
using Microsoft.AspNetCore.Components;
using MiniExcelLibs;
using Website.Client;
using Website.Client.Pages;
using Website.Client.Shared;
using Website.Shared;

namespace Website.Tests;

public class AccountTests : ClientContext
{
    private async Task<IRenderedComponent<App>> OpenAccount(string email, string pass)
    {
        await SignIn(email, pass);
        var app = Open("/account");
        // Waits for the loaded marker, the addresses and the orders table, so each test starts
        // with all three rendered.
        app.Until(() => { app.Find(".loaded"); app.Find(".address input"); app.Find(".orders-table"); });
        return app;
    }

    /// <summary>Types into a debounced search box, then runs the component's filter on the renderer at once: the timer's
    /// own re-render can't run under bUnit, so it is held back (long interval) and stopped once the input has started it.</summary>
    private static void Search<T>(IRenderedComponent<App> app, string selector, string filter, object value) where T : IComponent
    {
        const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
        object view = app.FindComponent<T>().Instance;
        var timer = (System.Timers.Timer)typeof(T).GetField("searchTimer", flags).GetValue(view);
        // An hour-long interval keeps the timer from firing during the test.
        timer.Interval = TimeSpan.FromHours(1).TotalMilliseconds;
        app.Until(() => { if (value is bool check) app.Find(selector).Change(check); else app.Find(selector).Input(value); });
        // Once the timer is enabled, the input handler has run, and stopping the timer cannot lose
        // the typed value.
        app.Until(() => Assert.True(timer.Enabled));
        timer.Stop();
        // The filter is run by name through reflection, on the renderer's dispatcher.
        app.InvokeAsync(() => typeof(T).GetMethod(filter, flags).Invoke(view, null));
    }

    /// <summary>
    /// Each row becomes its cells' trimmed text joined by "|", such as
    /// "1002|02/11/2026|PO-7781|£214.80|Sent to warehouse".
    /// </summary>
    private static List<string> Rows(IRenderedComponent<App> app, string selector = ".orders-table tbody tr")
        => app.FindAll(selector).Select(r => string.Join("|", r.Children.Select(c => c.TextContent.Trim()))).ToList();

    [Fact]
    public async Task AccountPageWelcomesTheUserWithAccountStatusAndItsButtonsNavigate()
    {
        var app = await OpenAccount("trade@cyralor.example", "Trade#2026");
        Assert.Equal("Welcome, Tom Trader", app.Find("h1").TextContent);
        Assert.Equal("£1,250.50|£5,000.00|Your account is ready to go.|02/10/2026",
            string.Join("|", app.FindAll(".status td").Select(td => td.TextContent.Trim(' ', '\u00A0'))));

        // Each button is pressed from a freshly opened page, because every click navigates away.
        foreach (var (button, url) in new[] { ("Manage Account", "auth/manage"), ("Back Orders", "/backorders"), ("Downloads", "/downloads") })
        {
            app = Open("/account");
            app.Until(() => app.FindAll("button").Single(b => b.TextContent == button).Click());
            // Nav.Uri is absolute, so the leading slash is dropped before both forms of url are
            // compared.
            app.Until(() => Assert.Equal("http://localhost/" + url.TrimStart('/'), Nav.Uri));
        }
    }

    [Fact]
    public void AccountStatusShowsOnHoldBeforeOverLimitBeforeReady()
    {
        // The status message sits in the third cell.
        string Status(AccountInfo info) => Render<AccountStatus>(p => p.Add(s => s.AccountInfo, info)).FindAll("td")[2].TextContent.Trim(' ', '\u00A0');

        // On hold wins even when the balance is far over the limit.
        Assert.StartsWith("Account is on stop.", Status(new AccountInfo { IsOnHold = true, Balance = 9000, CreditLimit = 100 }));
        // A balance just 0.01 over the limit counts as over it.
        Assert.StartsWith("Account is over it's credit limit.", Status(new AccountInfo { Balance = 100.01m, CreditLimit = 100 }));
        // A balance equal to the limit is still ready to go.
        Assert.Equal("Your account is ready to go.", Status(new AccountInfo { Balance = 100, CreditLimit = 100 }));
        var over = Render<AccountStatus>(p => p.Add(s => s.AccountInfo, new AccountInfo { Balance = 4870.25m, CreditLimit = 3000 }));
        // When the account is over its limit, the first cell is coloured red.
        Assert.Equal("text-colour-red", over.Find("td").ClassName);
    }

    [Fact]
    public async Task ClickingAnAddressMakesItTheDefaultAndItStaysAfterReload()
    {
        var app = await OpenAccount("trade@cyralor.example", "Trade#2026");
        Assert.Equal(new[] { true, false, false }, app.FindAll(".address input").Select(i => i.HasAttribute("checked")));

        app.Until(() => app.FindAll(".address")[1].Click());
        // Clicking the second address stores its code as this user's default.
        app.Until(() => Assert.Equal("L-BIK-2", Data.DefaultAddresses["u-trade"]));

        app = Open("/account");
        app.Until(() => Assert.Equal(new[] { false, true, false }, app.FindAll(".address input").Select(i => i.HasAttribute("checked"))));
    }

    [Fact]
    public async Task WithoutADefaultAddressTheFirstBecomesTheDefault()
    {
        // This user starts with no stored default.
        Assert.False(Data.DefaultAddresses.ContainsKey("u-admin"));
        await OpenAccount("admin@cyralor.example", "Admin#2026");
        Assert.Equal("L-CYR-1", Data.DefaultAddresses["u-admin"]);
    }

    [Fact]
    public async Task AddressChangeRequestOpensAMailtoWithUserAndAccountFilledIn()
    {
        var app = await OpenAccount("trade@cyralor.example", "Trade#2026");
        app.FindAll("button").Single(b => b.TextContent == "Request new or change of address").Click();
        // The address request leaves the page through a mailto navigation, which is the newest
        // entry in the history; spaces and line breaks are percent-encoded.
        app.Until(() => Assert.Equal("mailto:accounts@cyralor.example?subject=Address%20change%20request&body=Hello,%0D%0A%0D%0A"
            + "Please%20add%20or%20change%20a%20delivery%20address%20for%20trade@cyralor.example%20on%20account%20BIK001.%0D%0A%0D%0AAddress:%0D%0A%0D%0AThank%20you", Nav.History.First().Uri));
    }

    [Fact]
    public async Task WebOrdersListWithStatusesSearchesAndOpensAnOrderThatSavesCsv()
    {
        var app = await OpenAccount("trade@cyralor.example", "Trade#2026");
        // One status per order, in row order.
        Assert.Equal(new[] { "Received", "Failed", "Payment not authorized", "Sent to warehouse", "Completed" },
            app.FindAll(".orders-table tbody tr td:last-child").Select(td => td.TextContent));

        Search<WebOrdersView>(app, "input[placeholder='search web orders']", "FilterOrders", "7781");
        app.Until(() => Assert.Equal(new[] { "1002|02/11/2026|PO-7781|£214.80|Sent to warehouse" }, Rows(app)));

        app.Find(".orders-table tbody tr").Click();
        app.Until(() => Assert.EndsWith("/web-order/1002", Nav.Uri));
        app.Until(() => Assert.Equal("Web Order: 1002", app.Find("h1").TextContent));
        Assert.Contains("Bikes of Bristol Clifton", app.Find(".order-address-block").TextContent);
        // The line total is 6 × £22.20 = £133.20.
        Assert.Equal("VEL-TY-700|Velora Road Tyre 700x28|6|£18.50|£22.20|£133.20", Rows(app)[0]);

        app.FindAll("button").Single(b => b.TextContent == "Save CSV").Click();
        app.Until(() => JSInterop.VerifyInvoke("saveLocalFile"));
        var saved = JSInterop.VerifyInvoke("saveLocalFile").Arguments;
        Assert.Equal("ww_web_order_1002.csv", saved[0]);
        // Codes are quoted, numbers are not, and lines end in CRLF; the unit price comes from the
        // £18.50 column, not £22.20.
        Assert.Equal("\"Code\",\"Qty\",\"UnitPrice\"\r\n\"VEL-TY-700\",6,18.50\r\n\"TRK-BR-HYD\",1,68.00\r\n", saved[1]);
    }

    [Fact]
    public async Task AllOrdersSearchesAndOpensReturnsAndSalesOrdersThatSaveCsv()
    {
        var app = await OpenAccount("trade@cyralor.example", "Trade#2026");
        app.FindAll(".tabs button").Single(b => b.TextContent == "All Orders").Click();
        app.Until(() => Assert.Equal(4, Rows(app).Count));

        Search<OrdersView>(app, "input[placeholder='search orders']", "FilterOrders", "return");
        // "return" matches the order type, and the empty cell stays in the row.
        app.Until(() => Assert.Equal(new[] { "RT-000504|20/11/2026|RMA-118||£24.00|Credited|Return" }, Rows(app)));
        app.Find(".orders-table tbody tr").Click();
        // The order page is addressed by the numeric id 504, while the heading shows RT-000504.
        app.Until(() => Assert.EndsWith("/order/504", Nav.Uri));
        app.Until(() => Assert.Equal("Return Number: RT-000504", app.Find("h1").TextContent));
        Assert.Equal("Same as invoice address.", app.FindAll(".order-address-block p")[0].TextContent);
        // A return shows a Rec Qty column.
        Assert.Contains("Rec Qty", app.Find(".orders-table thead").TextContent);
        app.FindAll("button").Single(b => b.TextContent == "Save CSV").Click();
        app.Until(() => Assert.Equal(new object[] { "ww_order_RT-000504.csv", "\"Code\",\"Qty\",\"UnitPrice\"\r\n\"VEL-CH-11\",1,24.00\r\n" },
            JSInterop.VerifyInvoke("saveLocalFile").Arguments));

        app = Open("/order/501");
        app.Until(() => Assert.Equal("Order Number: SO-000501", app.Find("h1").TextContent));
        Assert.Contains("12 Harbour Road", app.FindAll(".order-address-block p")[0].TextContent);
        // A sales order has its own set of columns.
        Assert.Equal("Code|Name|Qty|Alloc|Disp Qty|BO Qty|Unit Price|Discount|VAT Rate|Gross Value", Rows(app, ".orders-table thead tr")[0]);
    }

    [Fact]
    public async Task BackOrdersSearchFilterAllocatedAndDownloadTheStubsBackOrdersAsExcel()
    {
        await SignIn("trade@cyralor.example", "Trade#2026");
        var app = Open("/backorders");
        app.Until(() => Assert.Equal(3, app.FindComponents<BackOrderItem>().Count));

        // The search text and the allocated box feed the same filter, so each change re-runs
        // FilterItems.
        Search<BackOrders>(app, "input[type=search]", "FilterItems", "velora");
        app.Until(() => Assert.Equal("VEL-TY-700", app.FindComponent<BackOrderItem>().Instance.BackOrder.ItemCode));
        // Adding the allocated filter to "velora" leaves nothing.
        Search<BackOrders>(app, "#allocated", "FilterItems", true);
        app.Until(() => Assert.Contains("No results found.", app.Find(".container").TextContent));
        // Clearing the search keeps the allocated filter, leaving two items.
        Search<BackOrders>(app, "input[type=search]", "FilterItems", "");
        app.Until(() => Assert.Equal(new[] { "TRK-BR-HYD", "TRK-CS-1142" }, app.FindComponents<BackOrderItem>().Select(b => b.Instance.BackOrder.ItemCode)));

        app.Find(".download").Click();
        // The download re-renders nothing, so the wait polls.
        await PollUntil(() => JSInterop.Invocations["saveAsFile"].Count > 0);
        var saved = JSInterop.VerifyInvoke("saveAsFile").Arguments;
        // The file name carries today's date as dd-MM-yyyy, so a run that crosses midnight can
        // fail.
        Assert.Equal($"backorders - {DateTime.Now:dd-MM-yyyy}.xlsx", saved[0]);
        // The second argument is the workbook in base64, read back with its header row as the
        // keys.
        var rows = new MemoryStream(Convert.FromBase64String((string)saved[1])).Query(useHeaderRow: true).Cast<IDictionary<string, object>>();
        // The file holds all of this account's back orders in the stub's order, whatever the
        // page's filters show.
        Assert.Equal(Data.BackOrders.Where(b => b.AccountCode == "BIK001").Select(b => $"{b.OrderNumber} {b.ItemCode} {b.Allocated}"),
            rows.Select(r => $"{r["Order Number"]} {r["Item Code"]} {r["Allocated"]}"));

        // With only the TradeBrowser role, the download is refused and the page shows its error.
        Data.Users.First(u => u.Id == "u-trade").Roles = new() { "TradeBrowser" };
        app.Find(".download").Click();
        app.Until(() => Assert.Contains("Could not download the back orders file", app.Find(".dialog").TextContent));
    }
}

/// <summary>Waits as WaitForAssertion does, with room for a slow machine.</summary>
internal static class Waits
{
    /// <summary>
    /// Allows 10 seconds, longer than WaitForAssertion's default.
    /// </summary>
    public static void Until<T>(this IRenderedComponent<T> app, Action assertion) where T : IComponent
        => app.WaitForAssertion(assertion, TimeSpan.FromSeconds(10));
}
