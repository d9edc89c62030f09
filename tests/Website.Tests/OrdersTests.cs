/*
 * Tests the signed-in shop flows end to end through the client App and the in-memory server: the
 * basket view, CSV upload, the classified kit builder, the staged checkout and the payment result
 * pages. Each test signs in, sets up server state through Data or ShopContext helpers, opens a
 * page, and drives it with clicks and input wrapped in Act. It then checks both the rendered
 * markup and the server's Store. Accounts, holidays, addresses and orders are changed on Data
 * before a page opens so the page sees them on its first request. EndSession checks how pages
 * answer once the session is over.
 */
using AngleSharp.Dom;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Website.Client;
using Website.Server;
using Website.Shared;

namespace Website.Tests;

// The shop's test classes run one at a time ("Shop" collection), keeping the load on the parallel suite down.
[Collection("Shop")]
public class BasketTests : ShopContext
{
    [Fact]
    public async Task BasketViewChangesTheStubsBasketAndLeadsToCheckoutAndUpload()
    {
        // The basket is given two lines with quantities 2 and 1 before the page opens, so the
        // header count reads 3, the sum of the quantities.
        await SignIn("trade@cyralor.example", "Trade#2026");
        Fill("u-trade", (5001, 2), (1008, 1));
        var app = Open("/");
        app.WaitForAssertion(() => Assert.Equal("3", app.Find(".basket-count").TextContent));

        await Act(() => app.Find("svg[aria-label='Basket']").ClickAsync());
        app.WaitForAssertion(() => Assert.Equal(2, app.FindAll(".basket-view-table-item").Count));
        Assert.Contains("Velora Chain 11 Speed", app.Find(".basket-view").TextContent);
        // Add on the first row raises its quantity from 2 to 3 in the view only; Update sends it,
        // after which the server lines read x3 and x1.
        await Act(() => app.Find(".basket-view-table-item svg[aria-label='Add']").ClickAsync());
        await Act(() => Button(app, "Update").ClickAsync());
        app.WaitForAssertion(() => Assert.Equal(new[] { "VC11-116 x3", "VA1-BLA-S x1" }, Lines("u-trade")));

        // Delete on the second row takes its line off the server without an Update.
        await Act(() => app.FindAll(".basket-view-table-item")[1].QuerySelector("svg[aria-label='Delete']").ClickAsync());
        app.WaitForAssertion(() => Assert.Equal(new[] { "VC11-116 x3" }, Lines("u-trade")));

        // Checkout leaves the basket for stage 1 of the checkout route.
        await Act(() => Button(app, "Checkout").ClickAsync());
        Assert.EndsWith("/checkout/1", Nav.Uri);
        await Act(() => app.Find("svg[aria-label='Basket']").ClickAsync());
        // Finding and clicking inside WaitForAssertion retries until the Upload CSV link exists in
        // the reopened basket view.
        app.WaitForAssertion(() => app.FindAll(".basket-view span").First(s => s.TextContent == "Upload CSV").Click());
        Assert.EndsWith("/upload-csv", Nav.Uri);
    }

    [Fact]
    public async Task CsvUploadChecksTheFileAndImportsItsRows()
    {
        await SignIn("trade@cyralor.example", "Trade#2026");
        var app = Open("/upload-csv");
        app.WaitForAssertion(() => app.FindComponent<InputFile>());

        // A 1,100,000-byte file ending in .txt fails both checks at once, so the error text
        // carries both messages.
        Act(() => app.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[1_100_000], "big.txt")));
        app.WaitForAssertion(() => Assert.Equal("File must be under 1MB. File type must be CSV.", app.Find(".upload-csv-error-text").TextContent.Trim()));

        // After the heading row, VC11-116 imports, while the unknown NOPE-1 and TR29-M with a
        // non-numeric quantity are listed as not imported, the latter with Qty 0.
        Act(() => app.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("Code,Qty\nVC11-116,4\nNOPE-1,2\nTR29-M,x\n", "order.csv")));
        await Act(() => Button(app, "Submit").ClickAsync());
        app.WaitForAssertion(() => Assert.Equal(2, app.FindAll(".upload-csv-result").Count));
        // Each result block is flattened to its heading, header cells and row cells joined by
        // spaces, so one string per block can be compared.
        Assert.Equal(new[] { "Imported Code Qty VC11-116 4", "Not Imported Code Qty NOPE-1 2 TR29-M 0" }, app.FindAll(".upload-csv-result")
            .Select(r => string.Join(" ", r.QuerySelectorAll("h4, th, td").Select(e => e.TextContent))));

        // Without headings the first row is imported too.
        await Act(() => app.FindAll("input[type=checkbox]")[1].ChangeAsync(true));
        // With no heading row the single row CTJ-BLA-S,2 is imported, so the basket holds it after
        // the four VC11-116 from the first upload.
        Act(() => app.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("CTJ-BLA-S,2\n", "more.csv")));
        await Act(() => Button(app, "Submit").ClickAsync());
        app.WaitForAssertion(() => Assert.Equal(new[] { "VC11-116 x4", "CTJ-BLA-S x2" }, Lines("u-trade")));

        // An upload refused once the session has ended says so and frees the button.
        await EndSession();
        await Act(() => Button(app, "Submit").ClickAsync());
        app.WaitForAssertion(() => Assert.Equal("An error occurred while uploading your file.", app.FindAll(".upload-csv-error-text").Last().TextContent.Trim()));
        Button(app, "Submit");
    }
}

[Collection("Shop")]
public class ClassifiedBuilderTests : ShopContext
{
    /// <summary>
    /// Finds a stage's section by its heading text, then the first body row containing the item
    /// text; First throws if either is missing, which fails the test.
    /// </summary>
    static IElement Row(IRenderedComponent<App> app, string stage, string item)
        => app.FindAll(".classified-page").First(s => s.QuerySelector("h2").TextContent.Contains(stage))
            .QuerySelectorAll("tbody tr").First(r => r.TextContent.Contains(item));

    /// <summary>
    /// Joins the parts summary's headings and each description's first div with " | ", so the
    /// running total and chosen parts compare in one assert.
    /// </summary>
    static string Parts(IRenderedComponent<App> app) => string.Join(" | ", app.Find(".item-div").QuerySelectorAll("h3, .description > div:first-child").Select(e => e.TextContent));

    [Fact]
    public async Task KitIsBuiltStageByStageAndGoesIntoTheBasket()
    {
        await SignIn("trade@cyralor.example", "Trade#2026");
        var app = Open("/classified-builder");
        // From prices: the mandatory shifter and the cheapest part of each stage, less the account's 8%.
        app.WaitForAssertion(() => Assert.Equal(new[] { "Hub Only Kit - From £756.24", "Wheels Kit - From £1,510.64" },
            app.FindAll(".kit-buttons button").Select(b => b.TextContent.Trim())));

        // Choosing the hub kit disables the other kit's button and shows that kit's two stages.
        await Act(() => Button(Settle<Website.Client.Pages.ClassifiedBuilder>(app), "Hub Only Kit - From £756.24").ClickAsync());
        Assert.True(app.FindAll(".kit-buttons button")[1].HasAttribute("disabled"));
        Assert.Equal(new[] { "1 - Choose Your Hub", "2 - Choose Your Cassette" }, app.FindAll(".classified-page h2").Select(h => h.TextContent));
        // £155.48 is the mandatory shifter alone, before any stage has a choice.
        Assert.Equal("Parts | £155.48 | Classified Powershift Shifter", Parts(app));

        await Act(() => Button(app, "Add to Basket").ClickAsync());
        // Adding with nothing chosen is refused with a dialog naming each empty stage on its own
        // line.
        app.WaitForAssertion(() => Assert.Contains("Stage 1: no item selected<br>Stage 2: no item selected", app.Find(".dialog").InnerHtml));

        await Act(() => Row(app, "Hub", "12x142").Children[1].ClickAsync());
        // A second hub in the same stage replaces the first: of the stage's two inputs only the
        // 12x148 one stays checked.
        await Act(() => Row(app, "Hub", "12x148").Children[1].ClickAsync());
        Assert.Equal(new[] { false, true }, app.FindAll(".classified-page")[0].QuerySelectorAll("input").Select(i => i.IsChecked()));
        await Act(() => Row(app, "Cassette", "Service Tool").Children[1].ClickAsync());
        Assert.Equal("Parts | £774.64 | Classified Powershift Shifter | Classified Powershift Hub | Classified Service Tool", Parts(app));
        // Clicking the service tool row again deselects it, so after picking the 11-36 cassette
        // the cassette stage holds just one part and the total moves from £774.64 to £837.20.
        await Act(() => Row(app, "Cassette", "Service Tool").Children[1].ClickAsync());
        await Act(() => Row(app, "Cassette", "11-36").Children[1].ClickAsync());
        Assert.Equal("Parts | £837.20 | Classified Powershift Shifter | Classified Powershift Hub | Classified Powershift Cassette", Parts(app));

        await Act(() => Button(app, "Add to Basket").ClickAsync());
        app.WaitForAssertion(() => Assert.Contains("Has been added to your basket.", app.Find(".list").TextContent));
        // The three parts go to the server's basket one of each, in stage order, and the builder
        // then clears its stages.
        Assert.Equal(new[] { "CLS-SHIFT x1", "CLS-HUB-148 x1", "CLS-CAS-1136 x1" }, Lines("u-trade"));
        app.WaitForAssertion(() => Assert.Empty(app.FindAll(".classified-page")));   // reset after adding

        await Act(() => Button(app, "Wheels Kit - From £1,510.64").ClickAsync());
        // Reset after choosing the wheels kit clears its stages and brings the total to £0.00
        // without adding anything.
        await Act(() => Button(app, "Reset").ClickAsync());
        Assert.Empty(app.FindAll(".classified-page"));
        Assert.Equal("Parts | £0.00", Parts(app));
    }

    [Fact]
    public async Task TradeBrowserIsSentToSignIn()
    {
        // The browse-only account may not use the builder, so the client sends it to the login
        // page.
        await SignIn("browser@cyralor.example", "Browse#2026");
        var app = Open("/classified-builder");
        app.WaitForAssertion(() => Assert.EndsWith("/auth/login", Nav.Uri));
    }
}

[Collection("Shop")]
public class CheckoutTests : ShopContext
{
    /// <summary>
    /// Collapses each element's white-space runs to single spaces, since Split with a null
    /// separator splits on white space, so text broken across tags and newlines compares as plain
    /// words.
    /// </summary>
    static string Text(IRenderedComponent<App> app, string selector)
        => string.Join(" | ", app.FindAll(selector).Select(e => string.Join(" ", e.TextContent.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))));

    /// <summary>
    /// Signs in, fills the basket, opens stage 1, then clicks Next stage minus one times, waiting
    /// for each next stage URL; for stage 3 that is two clicks, to /checkout/2 then /checkout/3.
    /// </summary>
    async Task<IRenderedComponent<App>> OpenCheckout(string email, string pass, string userId, int stage, params (long, int)[] lines)
    {
        await SignIn(email, pass);
        Fill(userId, lines);
        var app = Open("/checkout/1");
        app.WaitForAssertion(() => { app.Find(".loaded"); app.Find(".col1 .container"); });
        for (var n = 1; n < stage; n++)
        {
            Settle<Website.Client.Pages.Checkout>(app).Find("#nextButton").Click();
            // The lambda reads n while the loop is still on that step, because WaitForAssertion
            // blocks until the URL matches.
            app.WaitForAssertion(() => Assert.EndsWith($"/checkout/{n + 1}", Nav.Uri));
        }
        return Settle<Website.Client.Pages.Checkout>(app);
    }

    [Fact]
    public async Task ReviewKeepsQuantitiesInBoundsRefreshesAndDeletes()
    {
        var app = await OpenCheckout("trade@cyralor.example", "Trade#2026", "u-trade", 1, (5001, 2), (3002, 1));
        var qty = app.Find(".col1 input[type=number]");
        // An input of 0 followed by its change is raised back to 1, the lowest quantity the field
        // keeps.
        await Act(() => qty.InputAsync("0"));
        await Act(() => app.Find(".col1 input[type=number]").ChangeAsync("0"));
        Assert.Equal("1", app.Find(".col1 input[type=number]").GetAttribute("value"));
        // 12000 is over the cap, so on focus out it is cut to 9999 and marked with the red
        // background class.
        await Act(() => app.Find(".col1 input[type=number]").InputAsync("12000"));
        await Act(() => app.Find(".col1 input[type=number]").FocusOutAsync());
        Assert.Equal("9999", app.Find(".col1 input[type=number]").GetAttribute("value"));
        Assert.Equal("bgc-light-red", app.Find(".col1 input[type=number]").ClassName);

        await Act(() => app.Find(".col1 input[type=number]").InputAsync("6"));
        // Update sends the typed 6 for the first line while the second stays at 1.
        await Act(() => app.Find(".col1 svg[aria-label='Update']").ClickAsync());
        app.WaitForAssertion(() => Assert.Equal(new[] { "VC11-116 x6", "TR29-M x1" }, Lines("u-trade")));
        // Delete on the second row removes TR29-M from the server and from the rendered list.
        Settle<Website.Client.Pages.Checkout>(app).FindAll(".col1 svg[aria-label='Delete']")[1].Click();
        app.WaitForAssertion(() => Assert.Equal(new[] { "VC11-116 x6" }, Lines("u-trade")));
        app.WaitForAssertion(() => Assert.Single(app.FindAll(".col1 .item")));
    }

    [Fact]
    public async Task BackOrdersShowWhatIsShortWithItsEta()
    {
        // Stage 2 splits lines between stock and back order: 7 of TR29-M with 5 in stock puts 5 in
        // the first table and the remaining 2 in the second with ETA TBA, and the item with none
        // in stock goes wholly to the back-order table.
        var app = await OpenCheckout("trade@cyralor.example", "Trade#2026", "u-trade", 2, (3002, 7), (1006, 1));
        var tables = app.FindAll(".col1 .container").Select(t => string.Join(" ", t.TextContent.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))).ToList();
        Assert.Contains("TR29-M 5 in stock Qty: 5", tables[0]);
        Assert.Contains("TR29-M 5 in stockETA: TBA Qty: 2", tables[1]);
        Assert.Contains("VA1-BLA-XS 0 in stockETA: 20/01/2027 Qty: 1", tables[1]);
    }

    [Fact]
    public async Task DeliveryOptionsAddressServiceEstimateVoucherAndTerms()
    {
        // Today and the next two weekdays are holidays: dispatch waits for the third working day.
        var day = DateTime.Today;
        // Only weekdays are counted, so the loop stops after three weekday holidays with day one
        // past the last; for a Thursday start the holidays are Thursday, Friday and Monday and
        // dispatch is Tuesday, and a weekend day is moved on to Monday.
        for (var n = 0; n < 3; day = day.AddDays(1))
            if (day.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday)) { Data.Holidays.Add(new Holiday { Date = day }); n++; }
        var dispatch = day;
        while (dispatch.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday) dispatch = dispatch.AddDays(1);

        var app = await OpenCheckout("trade@cyralor.example", "Trade#2026", "u-trade", 3, (5001, 10));
        // The account's default address is the one shown first.
        Assert.Contains("12 Harbour Road", app.Find(".col1 p:nth-of-type(2)").TextContent);
        // The page renders once for the change and once more when the new address's charges are in.
        var checkout = app.FindComponent<Website.Client.Pages.Checkout>();
        var renders = checkout.RenderCount;
        await Act(() => app.FindAll(".col1 select")[0].ChangeAsync("L-BIK-2"));
        // Waiting for two more renders keeps the later asserts from reading the old address's
        // charges.
        checkout.WaitForState(() => checkout.RenderCount >= renders + 2);
        Assert.Contains("Avon Park", Settle<Website.Client.Pages.Checkout>(app).Find(".col1").TextContent);
        Assert.Equal(new[] { "Standard - £7.50", "Next Day - £12.95" }, app.FindAll(".col1 select")[1].QuerySelectorAll("option").Select(o => o.TextContent));
        // Service 2 is Next Day, whose estimate is the first weekday after dispatch: a Tuesday
        // dispatch gives Wednesday and a Friday one gives Monday.
        await Act(() => app.FindAll(".col1 select")[1].ChangeAsync("2"));
        var delivery = dispatch.AddDays(1);
        while (delivery.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday) delivery = delivery.AddDays(1);
        app.WaitForAssertion(() => Assert.Contains($"Delivery Estimate: {delivery:dd/MM/yyyy}", app.Find(".col1").TextContent));
        app.WaitForAssertion(() => Assert.Contains("Delivery: £12.95", Text(app, ".checkout-summary-row")));

        await Act(() => app.Find(".voucher-apply input").InputAsync("winter10"));
        await Act(() => app.Find(".voucher-apply button").ClickAsync());
        // The voucher's discount appears as its own summary row.
        app.WaitForAssertion(() => Assert.Contains("Voucher Discount: - £17.90", Text(app, ".checkout-summary-row")));

        // Next stays disabled until the terms box in the summary is ticked, and then reads Place
        // Order for this account.
        Assert.True(Settle<Website.Client.Pages.Checkout>(app).Find("#nextButton").HasAttribute("disabled"));
        await Act(() => app.Find(".checkout-summary-container input[type=checkbox]").ChangeAsync(true));
        Assert.False(app.Find("#nextButton").HasAttribute("disabled"));
        Assert.Equal("Place Order", app.Find("#nextButton").TextContent);

        // Once the session has ended, neither the estimate nor the charges are kept from before.
        await EndSession();
        // With the session ended, the charge for service 1 shows £7.50 and no estimate is kept.
        await Act(() => app.FindAll(".col1 select")[1].ChangeAsync("1"));
        app.WaitForAssertion(() => Assert.Contains("Delivery: £7.50", Text(app, ".checkout-summary-row")));
        Assert.DoesNotContain("Delivery Estimate", app.Find(".col1").TextContent);
        // Moving to another address after that leaves no charge, shown as --.
        await Act(() => app.FindAll(".col1 select")[0].ChangeAsync("L-BIK-3"));
        app.WaitForAssertion(() => Assert.Contains("Delivery: --", Text(app, ".checkout-summary-row")));

        // Charges given with none chosen yet: the first is chosen.
        var view = Render<Website.Client.Shared.CheckoutDelivery>(p => p.Add(d => d.PostageCharges, Data.PostageCharges).Add(d => d.InStockItems, new() { new BasketItem() }));
        Assert.Contains("Delivered within 3 working days of dispatch.", view.Markup);
    }

    [Fact]
    public async Task PlaceOrderCreatesOrderAndBackOrderAndEmptiesTheBasket()
    {
        // Three of variant 3001 are asked for; the placed order holds 2, a back order carries
        // TR29-S, and the variant's free stock is 0 afterwards.
        var app = await OpenCheckout("trade@cyralor.example", "Trade#2026", "u-trade", 3, (3001, 3));
        await Act(() => app.Find("input[maxlength='20']").InputAsync("PO-1"));
        await Act(() => app.Find("input[maxlength='20']").ChangeAsync("PO-1"));
        await Act(() => app.Find(".checkout-summary-container input[type=checkbox]").ChangeAsync(true));
        await Act(() => app.Find("#nextButton").ClickAsync());
        app.WaitForAssertion(() => Assert.Contains("Your order has been received successfully.", app.Markup));
        // The back order's number is the order's Id plus one, so both are read from the last
        // stored order.
        var order = Data.WebOrders.Last();
        // Non-breaking spaces and closing span tags are stripped so a label and its value match as
        // one string.
        Assert.Contains($"Order Number: {order.Id}", app.Markup.Replace("&nbsp;", " ").Replace("</span>", ""));
        Assert.Contains($"Back Order Number: {order.Id + 1}", app.Markup.Replace("&nbsp;", " ").Replace("</span>", ""));
        Assert.Equal(("BIK001", "PO-1", 2), (order.AccountCode, order.CustomerOrderNumber, order.Lines.Single().Qty));
        Assert.Equal("TR29-S", Data.BackOrders.Single(b => b.OrderNumber == (order.Id + 1).ToString()).ItemCode);
        Assert.Empty(Basket("u-trade").BasketItems);
        Assert.Equal(0, Data.FindVariant(3001).Variant.FreeStock);
    }

    [Fact]
    public async Task OrderTheStubRefusesShowsItsMessage()
    {
        // The account is put on hold before checkout opens, so placing the order is refused and
        // the basket keeps its single line.
        Data.Accounts.First(a => a.AccountNumber == "BIK001").IsOnHold = true;
        var app = await OpenCheckout("trade@cyralor.example", "Trade#2026", "u-trade", 3, (5001, 1));
        await Act(() => app.Find(".checkout-summary-container input[type=checkbox]").ChangeAsync(true));
        await Act(() => app.Find("#nextButton").ClickAsync());
        app.WaitForAssertion(() => Assert.Contains("An error occurred while submitting your order.", app.Markup));
        Assert.Contains("Error: Account BIK001 is on hold. Please contact our accounts team.", app.Markup);
        Assert.Single(Basket("u-trade").BasketItems);

        // Without delivery addresses or a default one, Place Order is still reached and says so.
        Data.Accounts.First(a => a.AccountNumber == "BIK001").IsOnHold = false;
        Data.Locations.Remove("BIK001");
        Data.DefaultAddresses.Remove("u-trade");
        // Checkout is opened again at stage 3 with no lines given, after the account's locations
        // and the user's default address are removed.
        app = await OpenCheckout("trade@cyralor.example", "Trade#2026", "u-trade", 3);
        await Act(() => app.Find(".checkout-summary-container input[type=checkbox]").ChangeAsync(true));
        await Act(() => app.Find("#nextButton").ClickAsync());
        app.WaitForAssertion(() => Assert.Contains("Error: The delivery address was not found.", app.Markup));
    }

    [Fact]
    public async Task PayNowChecksTheBillingAddressAndGoesToTheCardPayment()
    {
        // The pro-forma account gets Pay Now where the trade account gets Place Order.
        var app = await OpenCheckout("proforma@cyralor.example", "Proforma#2026", "u-proforma", 3, (5001, 1));
        await Act(() => app.Find(".checkout-summary-container input[type=checkbox]").ChangeAsync(true));
        Assert.Equal("Pay Now", app.Find("#nextButton").TextContent);
        Assert.False(app.Find("#nextButton").HasAttribute("disabled"));

        // Inputs 0, 2 and 5 are cleared and input 6 gets a 12-character postcode; the empty
        // messages are dropped, leaving four errors in input order, and Next is disabled.
        foreach (var n in new[] { 0, 2, 5 }) await Act(() => app.FindAll(".col1 .container input")[n].InputAsync(""));
        await Act(() => app.FindAll(".col1 .container input")[6].InputAsync("EX4 3LS 1234"));
        Assert.Equal("Name is required | Addr1 is required | City is required | Postcode cannot exceed 10 characters",
            string.Join(" | ", app.FindAll(".col1 .label-container span").Select(s => s.TextContent).Where(t => t != "")));
        Assert.True(app.Find("#nextButton").HasAttribute("disabled"));

        // Filling the required fields and a 7-character postcode clears the errors, so Next
        // submits and leads to the card payment route.
        foreach (var (n, value) in new[] { (0, "Pat Proforma"), (2, "4 High Street"), (5, "Exeter"), (6, "EX4 3LS") })
            await Act(() => app.FindAll(".col1 .container input")[n].InputAsync(value));
        await Act(() => app.Find("#nextButton").ClickAsync());
        app.WaitForAssertion(() => Assert.Contains("/card-payment/CYR-", Nav.Uri));
        // The billing address typed on the page is stored for the user, and the new order is not
        // yet authorized.
        Assert.Equal("Exeter", Data.BillingAddresses["u-proforma"].City);
        Assert.False(Data.WebOrders.Last().IsAuthorized);

        // The failure page with 4 in its route shows the bank's decline text, and Home returns to
        // the root path.
        var failed = Open("/transaction-payment-failed/4");
        failed.WaitForAssertion(() => Assert.Contains("Payment declined by bank.", failed.Markup));
        await Act(() => Button(failed, "Home").ClickAsync());
        Assert.Equal("/", new Uri(Nav.Uri).AbsolutePath);
    }
}

[Collection("Shop")]
public class PaymentTests : ShopContext
{
    [Fact]
    public async Task PaymentSuccessShowsAPaidOrderOnly()
    {
        // Not signed in (a session that ended while paying), the details can't be had.
        var signedOut = Open("/payment-success/CYR-PAID");
        signedOut.WaitForAssertion(() => Assert.Contains("cannot find your order details", signedOut.Markup));

        await SignIn("proforma@cyralor.example", "Proforma#2026");
        // Both orders belong to the signed-in account, but only the one marked authorized shows
        // its details.
        Data.WebOrders.Add(new AccountWebOrder { Id = 100777, AccountCode = "PRO001", TotalGrossValue = 160.2m, VendorTxCode = "CYR-PAID", IsAuthorized = true });
        Data.WebOrders.Add(new AccountWebOrder { Id = 100778, AccountCode = "PRO001", TotalGrossValue = 99m, VendorTxCode = "CYR-UNPAID" });

        var paid = Open("/payment-success/CYR-PAID");
        paid.WaitForAssertion(() => Assert.Contains("100777", paid.Markup));
        Assert.Contains("Order Number", paid.Markup);
        Assert.Contains("Order Value", paid.Markup);
        // The stored value 160.2 is shown as £160.20.
        Assert.Contains("£160.20", paid.Markup);

        var unpaid = Open("/payment-success/CYR-UNPAID");
        unpaid.WaitForAssertion(() => Assert.Contains("cannot find your order details", unpaid.Markup));
    }

    [Fact]
    public async Task TransactionPaymentSuccessShowsAllocationsOfAPaidPayment()
    {
        // Nor are a payment's without a session.
        var signedOut = Open("/transaction-payment-success/INV-PAID");
        signedOut.WaitForAssertion(() => Assert.Contains("cannot load your payment details", signedOut.Markup));

        await SignIn("trade@cyralor.example", "Trade#2026");
        // The allocation and the customer transaction share SLPostedCustomerTranID 7, so the page
        // shows the transaction's reference and date beside the allocated value and discount.
        Data.InvoicePayments.Add(new InvoicePayment
        {
            VendorTxCode = "INV-PAID", AccountCode = "BIK001", Paid = true,
            Payment = new Payment { PaymentValue = 1225.49m, DiscountValue = 25.01m },
            PaymentAllocations = new() { new PaymentAllocation { SLPostedCustomerTranID = 7, AllocatedValue = 1225.49m, AllocatedDiscount = 25.01m } },
            CustomerTransactions = new() { new CustomerTransaction { SLPostedCustomerTranID = 7, TransactionReference = "INV-5521", TransactionDate = new DateTime(2026, 10, 2) } }
        });

        var app = Open("/transaction-payment-success/INV-PAID");
        app.WaitForAssertion(() => Assert.Contains("INV-5521", app.Markup));
        Assert.Contains("02/10/2026", app.Markup);
        Assert.Contains("£1,225.49", app.Markup);
        Assert.Contains("£25.01", app.Markup);

        // A code with no stored payment gets the same message as a signed-out visitor.
        var unknown = Open("/transaction-payment-success/INV-NONE");
        unknown.WaitForAssertion(() => Assert.Contains("cannot load your payment details", unknown.Markup));
    }
}
