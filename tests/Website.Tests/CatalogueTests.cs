/*
 * Renders the shop's catalogue pages and checks what a visitor or a signed-in trade account sees:
 * the toolbar search and its facet filters, brand and category pages, the product page with its
 * variants, quantity, trade prices, basket, images and related rows, and then the dealer map and
 * downloads. Actions go through Act, and product pages through Settle. Calls the page makes to
 * JavaScript are recorded by bUnit's JSInterop, and tests read their arguments (addPins,
 * zoomScroll2, open) to check what the page asked the browser to do. Basket and user changes are
 * checked in the stub's Data.
 */
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components.Web;
using Website.Client.Services;
using Website.Shared;

namespace Website.Tests;

// The shop's test classes run one at a time ("Shop" collection), keeping the load on the parallel suite down.
[Collection("Shop")]
public class SearchTests : ShopContext
{
    /// <summary>
    /// Result names in the order the cards are rendered.
    /// </summary>
    static string[] Cards(IRenderedComponent<Website.Client.App> app)
        => app.FindAll(".item-card .search-result-name").Select(c => c.TextContent).ToArray();

    /// <summary>
    /// Finds the checkbox whose label text, trimmed, equals the name exactly; First throws if no
    /// label has it.
    /// </summary>
    static IElement Option(IRenderedComponent<Website.Client.App> app, string name)
        => app.FindAll(".filter-container label").First(l => l.TextContent.Trim() == name).QuerySelector("input");

    [Fact]
    public async Task ToolbarSearchShowsResultsAsCardsInRows()
    {
        var app = Open("/");
        app.WaitForAssertion(() => app.Find(".toolbar .search input"));
        var input = app.Find(".toolbar .search input");

        await Act(() => input.ChangeAsync("ve"));
        await Act(() => input.KeyUpAsync(new KeyboardEventArgs { Key = "Enter" }));
        // A two-letter term leaves the page where it is, while "velora" below goes to its search
        // page.
        Assert.Equal("http://localhost/", Nav.Uri);

        await Act(() => input.ChangeAsync("velora"));
        await Act(() => input.KeyUpAsync(new KeyboardEventArgs { Key = "Enter" }));
        Assert.EndsWith("/search/velora", Nav.Uri);
        app.WaitForAssertion(() => Assert.Equal(4, Cards(app).Length));
        Assert.Contains("Velora Aero 1", Cards(app));
        // 1280px wide: (1280 - 306) / 300 rounds to 3 cards a row.
        Assert.All(app.FindAll(".item-container > .item-card"), c => Assert.Contains("calc(33.33", c.GetAttribute("style")));

        // The input is found again for each event rather than reusing the one found earlier.
        await Act(() => app.Find(".toolbar .search input").ChangeAsync("nothing-like-this"));
        await Act(() => app.Find(".toolbar .search input").KeyUpAsync(new KeyboardEventArgs { Key = "Enter" }));
        app.WaitForAssertion(() => Assert.Contains("No results found.", app.Markup));
    }

    [Fact]
    public async Task FacetsNarrowResultsDisableWhatNoItemHasAndWriteTheUrl()
    {
        var app = Open("/search/bikes");
        app.WaitForAssertion(() => Assert.Equal(4, Cards(app).Length));
        Assert.True(Option(app, "Bikes").IsChecked());   // the only department is ticked
        Assert.Contains("Frame Material", app.Find(".filter-names-container").TextContent);

        await Act(() => Option(app, "Carbon").ChangeAsync(true));
        // Ticking Carbon keeps the order of the cards and leaves two.
        app.WaitForAssertion(() => Assert.Equal(new[] { "Velora Aero 1", "Trekline Summit FS" }, Cards(app)));
        // An option disabled here has no item among the narrowed results.
        Assert.True(Option(app, "Aluminium").IsDisabled());
        // The URL is compared as exact text, so the order of its parameters matters.
        Assert.EndsWith("/search/bikes?f=1&fov=1000", Nav.Uri);

        await Act(() => Option(app, "Trekline").ChangeAsync(true));
        app.WaitForAssertion(() => Assert.Equal(new[] { "Trekline Summit FS" }, Cards(app)));
        // With Trekline ticked, the other brand and the Road Bikes option have nothing left and
        // are disabled.
        Assert.True(Option(app, "Velora").IsDisabled());
        Assert.True(Option(app, "Road Bikes").IsDisabled());
        Assert.EndsWith("/search/bikes?f=1&fov=1000&b=Trekline", Nav.Uri);

        // Unticking the department clears its values.
        await Act(() => Option(app, "Bikes").ChangeAsync(false));
        // The brand filter stays, so both Trekline items return, including one that is not carbon.
        app.WaitForAssertion(() => Assert.Equal(new[] { "Trekline Ridge 29", "Trekline Summit FS" }, Cards(app)));
        // Only the brand is left in the URL once the department's values are cleared.
        Assert.EndsWith("/search/bikes?b=Trekline", Nav.Uri);
    }

    [Theory]
    [InlineData("/search/bikes?f=1,11&fov=1111", "Full Suspension", "Trekline Summit FS")]
    [InlineData("/search/bikes?b=velora", "Velora", "Velora Aero 1,Velora Endurance 2")]
    public void FilterInTheUrlIsReadBack(string url, string ticked, string cards)
    {
        var app = Open(url);
        app.WaitForAssertion(() => Assert.Equal(cards.Split(','), Cards(app)));
        Assert.True(Option(app, ticked).IsChecked());
    }

    [Fact]
    public void BrandPageShowsCountLinksHtmlAndFlaggedHighlights()
    {
        var app = Open("/brand/Trekline");
        // The count and the links come from the brand's items and categories.
        app.WaitForAssertion(() => Assert.Contains("We've found 2 items in Trekline", app.Find(".brand-page-info").TextContent));
        Assert.Equal(new[] { "/products/trekline-bikes", "/products/trekline-mountain-bikes", "/products/trekline-mtb" },
            app.FindAll(".categories a.link").Select(a => a.GetAttribute("href")));
        Assert.Contains("Mountain bikes built for the hills.", app.Find(".description").InnerHtml);
        // Only the Latest and Popular rows are shown for this brand, not Deals.
        app.WaitForAssertion(() => Assert.Equal(new[] { "Latest Trekline Products", "Popular Trekline Products" },
            app.FindAll(".items h2").Select(h => h.TextContent)));
        Assert.Equal(4, app.FindAll(".items .item-card").Count);
    }

    [Fact]
    public void BrandLinkOpensThatBrandsItemsInTheFacet()
    {
        // A category route gives the same cards and a title built from that category.
        var app = Open("/products/velora-drivetrain");
        app.WaitForAssertion(() => Assert.Equal(new[] { "Velora Chain 11 Speed", "Velora Cassette 12 Speed" }, Cards(app)));
        Assert.Equal("Velora Drivetrain", app.Find("h1.title").TextContent);
    }
}

[Collection("Shop")]
public class ProductTests : ShopContext
{
    /// <summary>
    /// Gives the product page's getInnerText call for "desc-span" a fixed answer, since no browser
    /// runs here.
    /// </summary>
    public ProductTests() => JSInterop.Setup<string>("getInnerText", "desc-span").SetResult("A product");

    /// <summary>
    /// Each row's cells are joined with commas, so "VA1-BLA-M,Black,M,3,£2,499.00" keeps the size
    /// at Split(',')[2] even though the price has a comma of its own.
    /// </summary>
    static string[] Rows(IRenderedComponent<Website.Client.App> app)
        => app.FindAll(".option-table tbody tr").Select(r => string.Join(",", r.Children.Select(c => c.TextContent))).ToArray();

    /// <summary>
    /// Waits for the option table, the description list and the .loaded marker before handing the
    /// page to Settle.
    /// </summary>
    IRenderedComponent<Website.Client.App> OpenProduct(string url)
    {
        var app = Open("/product/" + url);
        app.WaitForAssertion(() => { app.Find(".option-table"); app.Find("#desc-span li"); app.Find(".loaded"); });
        return Settle<Website.Client.Pages.Product>(app);
    }

    [Fact]
    public async Task VariantsSortAndSelectingOneChangesImagesDescriptionAndEta()
    {
        var app = OpenProduct("velora-aero-1");
        Assert.Equal(new[] { "Code", "Colour", "Size", "Stock", "SSP" }, app.FindAll(".option-table th").Select(h => h.TextContent));
        // Fewer than half in stock: "Show In Stock Only" starts ticked.
        Assert.True(app.Find("#showInStock").IsChecked());
        // In-stock rows come ordered by colour and then by size.
        Assert.Equal(new[] { "VA1-BLA-M,Black,M,3,£2,499.00", "VA1-BLA-L,Black,L,2,£2,499.00", "VA1-BLU-M,Blue,M,4,£2,499.00", "VA1-RED-S,Red,S,1,£2,499.00" }, Rows(app));

        await Act(() => app.Find("#showInStock").ChangeAsync(false));
        Settle<Website.Client.Pages.Product>(app);
        // With the filter off, the size column reads XS, S, M, L.
        Assert.Equal(new[] { "XS", "S", "M", "L" }, Rows(app).Select(r => r.Split(',')[2]));

        // The third colour thumbnail is chosen first, then the third row of the table it leaves,
        // which selects VA1-RED-M.
        Settle<Website.Client.Pages.Product>(app).FindAll(".colour-thumb")[2].Click();
        Settle<Website.Client.Pages.Product>(app).FindAll(".option-table tbody tr")[2].Click();
        app.WaitForAssertion(() => Assert.Contains("Code: VA1-RED-M", app.Find("#desc-span").TextContent));
        Assert.Equal("content/images/main/velora-aero-1-red.jpg", app.Find("#mainimage").GetAttribute("src"));
        Assert.Contains("ETA: 10/02/2027", app.FindAll(".details p").Select(p => p.TextContent));
        // Signed out, no trade price is shown.
        Assert.DoesNotContain("ex VAT Trade", app.Markup);

        // After a product with nothing in stock, the next product offers the filter again.
        Nav.NavigateTo("/product/velora-endurance-2");
        app.WaitForAssertion(() => Assert.Contains("Endurance 2", app.Find(".details h2").TextContent));
        Settle<Website.Client.Pages.Product>(app);
        Nav.NavigateTo("/product/velora-aero-1");
        app.WaitForAssertion(() => Assert.True(app.Find("#showInStock").IsChecked()));
    }

    [Fact]
    public async Task QuantityStaysWithinBoundsAndWarnsAboveStock()
    {
        // The variant id in the URL selects VA1-RED-S, which has 1 in stock.
        var app = OpenProduct("velora-aero-1/1004");
        Assert.Contains("Code: VA1-RED-S", app.Find("#desc-span").TextContent);
        // Remove at 1 stays at 1, the lower bound.
        await Act(() => app.Find("svg[aria-label='Remove']").ClickAsync());
        Assert.Equal("1", app.Find(".qty-input").GetAttribute("value"));
        Assert.Empty(app.FindAll(".stock-qty-warning"));
        // Add makes 2, one more than the stock of 1, so the warning shows.
        await Act(() => app.Find("svg[aria-label='Add']").ClickAsync());
        Assert.Equal("Greater than quantity in stock", app.Find(".stock-qty-warning").TextContent);
        await Act(() => app.Find(".qty-input").InputAsync("9999"));
        // With 9999 typed, Add leaves it at 9999, the upper bound.
        await Act(() => app.Find("svg[aria-label='Add']").ClickAsync());
        Assert.Equal("9999", app.Find(".qty-input").GetAttribute("value"));
    }

    [Fact]
    public void UnknownProductIsNotFound()
    {
        var app = Open("/product/no-such-bike");
        app.WaitForAssertion(() => Assert.Contains("Product not found.", app.Markup));
    }

    [Fact]
    public async Task MatchingTradeUserSeesGroupPriceQuantityBreaksAndBoxPrice()
    {
        await SignIn("trade@cyralor.example", "Trade#2026");
        var app = OpenProduct("velora-chain-11");
        // 21.00 less the account's 10% on the group; only breaks above that discount are offered.
        app.WaitForAssertion(() => Assert.Contains("£18.90", app.Find(".prod-trade").TextContent));
        // Breaks are offered only above the account's 10%, here 15% at 10 and 20% at 50.
        Assert.Equal(new[] { "Buy 10 or more and receive a 15% discount. ", "Buy 50 or more and receive a 20% discount. " },
            app.FindAll(".flex-qty-breaks span").Select(s => s.TextContent));
        Assert.Contains("£19.00", app.Markup);
        Assert.Contains("Box qty", app.Markup);

        Nav.NavigateTo("/product/trekline-ridge-29");
        app.WaitForAssertion(() =>
        {
            // On this bike the offer text starts "Save 10" and the last trade price is struck
            // through.
            Assert.StartsWith("Save 10", app.Find(".flex-numbers .price-offer").TextContent);
            Assert.Contains("strikethrough", app.FindAll(".prod-trade").Last().ClassName);
        });
    }

    [Fact]
    public async Task DealerCodeMismatchHidesTradePrices()
    {
        await SignIn("proforma@cyralor.example", "Proforma#2026");
        var app = OpenProduct("trekline-ridge-29");
        // This account's trade prices are hidden, and adding to the basket is refused.
        Assert.DoesNotContain("ex VAT Trade", app.Markup);
        await Act(() => app.Find("button.basket-button").ClickAsync());
        app.WaitForAssertion(() => Assert.Contains("Not Authorized", app.Find(".list").TextContent));
    }

    [Fact]
    public async Task ThumbnailSwitchesMainImageAndZoomOverlayScrollsAndCloses()
    {
        var app = OpenProduct("velora-aero-1");
        Assert.Equal(3, app.FindAll(".thumbnail-viewer img").Count);
        await Act(() => app.FindAll(".thumbnail-viewer img")[1].ClickAsync());
        // The second thumbnail becomes the main image.
        Assert.Equal("content/images/main/velora-aero-1-side.jpg", app.Find("#mainimage").GetAttribute("src"));

        await Act(() => app.Find("#mainimage").ClickAsync());
        // Clicking the main image opens an overlay with all three images.
        app.WaitForAssertion(() => Assert.Equal(3, app.FindAll(".zoom-image-overlay img.image").Count));
        // The arrows scroll the overlay to the next image and back.
        await Act(() => app.Find(".change-btns.right").ClickAsync());
        await Act(() => app.Find(".change-btns.left").ClickAsync());
        var scrolled = JSInterop.Invocations["zoomScroll2"].Select(i => (string)i.Arguments[0]).ToList();
        Assert.Equal(2, scrolled.Count);
        // Right and left each call zoomScroll2 once, with different targets.
        Assert.NotEqual(scrolled[0], scrolled[1]);
        await Act(() => app.Find(".close-btn").ClickAsync());
        // Closing adds the fade-out class.
        Assert.Contains("anim-fade-out", app.Find(".zoom-image-overlay").ClassName);
    }

    [Fact]
    public async Task SignedOutAddToBasketOffersTheRetailSite()
    {
        var app = OpenProduct("velora-aero-1");
        await Act(() => app.Find("button.basket-button").ClickAsync());
        app.WaitForAssertion(() => Assert.Contains("Not logged in", app.Find(".list").TextContent));
        Assert.Equal("Not Logged In", app.Find(".dialog .title").TextContent);
        await Act(() => app.FindAll(".dialog button").First(b => b.TextContent == "Yes").ClickAsync());
        // window.open's window can't come back to .NET: the call returns nothing.
        var open = JSInterop.Invocations["open"].Single();
        // The retail search link carries the code of the first variant row.
        Assert.Equal(("https://shop.retailer.example/facetresults.aspx?Term=VA1-BLA-M", true), (open.Arguments[0], open.IsVoidResultInvocation));
    }

    [Fact]
    public async Task TradeBrowserIsNotAuthorizedToAddToBasket()
    {
        await SignIn("browser@cyralor.example", "Browse#2026");
        var app = OpenProduct("velora-chain-11");
        await Act(() => app.Find("button.basket-button").ClickAsync());
        app.WaitForAssertion(() => Assert.Contains("Not Authorized", app.Find(".list").TextContent));
        // The basket is read with the indexer, which throws if the stub holds no basket for
        // u-browser, so this also requires that entry.
        Assert.Empty(Data.Baskets["u-browser"].BasketItems);
    }

    [Fact]
    public async Task TradeUserAddsToTheStubsBasket()
    {
        await SignIn("trade@cyralor.example", "Trade#2026");
        var app = OpenProduct("velora-chain-11");
        // Add raises the quantity from 1 to 2 before the basket button is pressed.
        await Act(() => app.Find("svg[aria-label='Add']").ClickAsync());
        await Act(() => app.Find("button.basket-button").ClickAsync());
        app.WaitForAssertion(() => Assert.Contains("There're now 2 items in your basket.", app.Find(".list").TextContent));
        var line = Assert.Single(Data.Baskets["u-trade"].BasketItems);
        // The line is stored at the group price of 18.90 for the account.
        Assert.Equal(("VC11-116", 2, 18.90m), (line.ItemCode, line.Qty, line.DiscountedPrice));
    }

    [Fact]
    public void AlsoBoughtAndAlsoInRangeRows()
    {
        // The stub's data is changed before the page opens, so the page loads the jersey without a
        // brand.
        Data.Products.Single(p => p.Url == "corvex-team-jersey").Brand = null;
        var app = OpenProduct("velora-aero-1");
        app.WaitForAssertion(() => Assert.Equal(2, app.FindAll("h2.heading").Count));
        var rows = app.FindAll("h2.heading").Select(h => h.TextContent + ": " + string.Join(", ", h.NextElementSibling.QuerySelectorAll("h1").Select(n => n.TextContent)));
        Assert.Equal(new[] { "Customer's Also Bought: Velora Chain 11 Speed, Team Jersey", "Also In Range: Velora Endurance 2" }, rows);
        // The first item link is relative and ends in a slash.
        Assert.Equal("product/velora-chain-11/", app.Find("a.item").GetAttribute("href"));
    }
}

[Collection("Shop")]
public class DealerMapAndDownloadsTests : ShopContext
{
    [Fact]
    public async Task DealerMapPinsFollowTheBrandAndAPinShowsTheDealer()
    {
        var app = Open("/dealer-map");
        app.WaitForAssertion(() => app.Find(".loaded"));
        // The last addPins call carries all four pins once the map has loaded.
        app.WaitForAssertion(() => Assert.Equal(4, ((List<MapPin>)JSInterop.Invocations["addPins"].Last().Arguments[0]).Count));
        // Picking a brand code sends a new addPins call with only that brand's dealers.
        await Act(() => app.Find("select").ChangeAsync("TRK"));
        var pins = (List<MapPin>)JSInterop.Invocations["addPins"].Last().Arguments[0];
        Assert.Equal(new[] { "Bikes of Bristol", "Leeds Cycle Hub" }, pins.Select(p => p.Title));

        // Calls the pin-click callback on the renderer's thread, as the map script would for
        // dealer D1.
        app.InvokeAsync(() => ScrollListener.MapPinClick("D1"));
        var controls = app.Find(".controls").TextContent;
        foreach (var text in new[] { "Bikes of Bristol", "12 Park Street", "BS1 5HX", "Tel: 0117 496 0001", "This dealer specialises in:", "Velora", "Trekline" })
            Assert.Contains(text, controls);
        // The shop and web links are protocol-relative, and the e-mail link uses mailto.
        Assert.Equal(new[] { "//shop.cyralor.example", "mailto:shop@bikesofbristol.example", "//www.bikesofbristol.example" },
            app.FindAll(".controls p a").Select(a => a.GetAttribute("href")));
    }

    [Fact]
    public async Task DownloadsListsDataFilesAndImagePacks()
    {
        await SignIn("trade@cyralor.example", "Trade#2026");
        var app = Open("/downloads");
        // Four file headings across the columns.
        app.WaitForAssertion(() => Assert.Equal(4, app.FindAll(".columns h3").Count));
        Assert.Equal("Data Files Price List cyralor-prices.csv Stock File cyralor-stock.csv",
            string.Join(" ", app.FindAll(".columns > div")[0].QuerySelectorAll("h2, h3, span").Select(e => e.TextContent)));
        // The second column's last link is the image pack's zip.
        Assert.Equal("content/downloads/velora-images.zip", app.FindAll(".columns > div")[1].QuerySelectorAll("a").Last().GetAttribute("href"));
    }
}
