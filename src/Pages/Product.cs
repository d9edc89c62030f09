/*
 * A Blazor product page that shows one product and its variants, chosen by the URL slug and
 * optionally by an item ID. OnInitializedAsync reads the user and account info and creates a
 * one-shot timer. OnParametersSetAsync then fetches and sorts the variants, picks one, and loads
 * its images, description, group discount and quantity breaks before the first full render.
 * Assigning SelectedItem, either there or from the OptionsTable callback, reloads images,
 * description and displayed prices. The render tree is built by hand with fixed sequence numbers.
 * AddToBasket checks login, role and dealer code before it posts the chosen quantity.
 */
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Globalization;
using System.Net.Http.Json;
using Website.Client.Services;
using Website.Shared;
using Website.Client.Shared;
using System.Linq;

namespace Website.Client.Pages
{
    /// <summary>
    /// The page answers both the bare product slug and the slug followed by a variant ID; the
    /// second route sets ItemId.
    /// </summary>
    [Layout(typeof(MainLayout))]
    [Route("/product/{Url}")]
    [Route("/product/{Url}/{ItemId}")]
    public class Product : ComponentBase
    {
        /// <summary>
        /// This attribute name is added to each element and to each raw markup string so the page's
        /// scoped stylesheet matches the handwritten render tree.
        /// </summary>
        private const string CssScope = "b-i2vczgf3ij";

        /// <summary>
        /// The plus and minus icons keep this within 1 to 9999. A value typed into the number input
        /// goes straight through the binder.
        /// </summary>
        private int qty = 1;

        /// <summary>
        /// A null list means the data is still loading and a loader is shown. An empty list means
        /// the slug matched nothing.
        /// </summary>
        private List<StockItemPP> Items { get; set; }

        /// <summary>
        /// The cache is keyed by stock item ID, so switching back to a variant seen before reuses
        /// its image list without another request.
        /// </summary>
        private Dictionary<long, List<StockItemImage>> imageCache
            = new Dictionary<long, List<StockItemImage>>();
        private List<StockItemImage>? selectedItemImages;

        /// <summary>
        /// Only non-empty descriptions are cached, so an empty one is fetched again on the next
        /// selection.
        /// </summary>
        private Dictionary<long, string> descriptionCache = new Dictionary<long, string>();
        /// <summary>
        /// selectedDescription holds HTML that is rendered raw. selectedDescriptionText is the
        /// plain text read back from the rendered span and used for the description meta tag.
        /// </summary>
        private string? selectedDescription;
        private string? selectedDescriptionText;

        [Parameter]
        public string Url { get; set; }
        public string ModelCodeSingle { get; set; }

        [CascadingParameter]
        private Task<AuthenticationState> AuthStateTask { get; set; }

        [Parameter]
        public string? ItemId { get; set; }

        [Inject]
        private IJSRuntime js { get; set; }

        [Inject]
        private NavigationManager nav { get; set; }

        [Inject]
        private SessionData sd { get; set; }
        /// <summary>
        /// While true, the basket button is replaced by a static button with an ellipsis animation
        /// and no click handler, so a second click does nothing until the request ends.
        /// </summary>
        private bool addButtonBusy;

        [Inject]
        private HttpClient http { get; set; }

        [Inject]
        private AuthenticationStateProvider asp { get; set; }

        /// <summary>
        /// Trade and box prices and quantity breaks appear only when both flags are true;
        /// GetAuthState sets them.
        /// </summary>
        private bool isTrade;
        private bool isDealer;

        [Inject]
        private PublicHttp pubHttp { get; set; }

        [Inject]
        private HtmlHelpers htmlHelpers { get; set; }

        /// <summary>
        /// Set once in OnInitializedAsync, and only for Admin or TradeUser; otherwise null.
        /// AddToBasket uses it for the dealer-code check.
        /// </summary>
        private AccountInfo? accountInfo;

        private ProductGroupDiscount? productGroupDiscount;
        private List<QuantityBreakDiscount> quantityBreakDiscounts = new();

        /// <summary>
        /// A one-shot timer: AutoReset is false, so each Start fires Elapsed once after 300 ms.
        /// </summary>
        private System.Timers.Timer timer;

        /// <summary>
        /// Drives the class of an empty marker div rendered in every state. It turns "loaded" once
        /// parameters have been processed or the product is found missing.
        /// </summary>
        private bool loading = true;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Three states: still loading (null), not found (empty), or full details.
            if (Items == null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "page pad2");
                builder.AddAttribute(2, "style", "padding-top: 10%;");
                builder.AddAttribute(3, CssScope);
                builder.OpenComponent<Loader>(4);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (Items.Count == 0)
            {
                builder.AddMarkupContent(5,
                    $"<div class=\"page pad2\" {CssScope}><p class=\"content-padding\" {CssScope}>Product not found.</p></div>");
            }
            else
            {
                // The region gives BuildProductDetails its own sequence space starting at 0, so
                // its numbers don't collide with the ones used here.
                builder.OpenRegion(6);
                BuildProductDetails(builder);
                builder.CloseRegion();
            }

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", loading ? "loading" : "loaded");
            builder.AddAttribute(9, CssScope);
            builder.CloseElement();

            // While loading, both parts fall back to empty strings, so the title shows only its
            // fixed prefix.
            builder.OpenComponent<PageTitle>(10);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(0, "Cyralor B2B - ");
                title.AddContent(1, Items?.FirstOrDefault()?.Brand ?? "");
                title.AddContent(2, " ");
                title.AddContent(3, Items?.FirstOrDefault()?.ModelName ?? "");
            }));
            builder.CloseComponent();

            builder.OpenComponent<HeadContent>(12);
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(head =>
            {
                head.AddMarkupContent(0,
                    "<meta name=\"keywords\" content=\"bikes bicycles cycles cycling frames parts accessories clothing b2b a2z anvl bbb cactus tongue ceramicspeed colnago dainese dvo fsa granite gravity high5 hutchinson icetoolz master lock morgan blue nokon prevelo sendhit thok transition urge vision classified bottom brackets cranks chainsets chainrings\" " +
                    CssScope + ">");
                head.OpenElement(1, "meta");
                head.AddAttribute(2, "name", "description");
                // This stays empty until GetDescriptionText has read the rendered description back
                // from the DOM after a render.
                head.AddAttribute(3, "content", selectedDescriptionText ?? "");
                head.AddAttribute(4, CssScope);
                head.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void BuildProductDetails(RenderTreeBuilder builder)
        {
            var first = Items[0];
            // This avoids repeating the brand: with Brand "X", a ModelName of "X Frame" stays "X
            // Frame", while "Frame" becomes "X Frame".
            var title = first.ModelName.Contains(first.Brand)
                ? first.ModelName
                : first.Brand + " " + first.ModelName;

            // The zero check avoids dividing by zero. For example, TradePrice 50 with
            // TradeOfferPrice 40 gives 1 − 0.8 = 0.2, formatted by P0 as about "Save 20%". This
            // uses the raw SelectedItem prices, not the group-discounted tradePrice field.
            var tradeSaving = SelectedItem.TradePrice <= 0m
                ? ""
                : $"Save {1m - SelectedItem.TradeOfferPrice / SelectedItem.TradePrice:P0}";
            // When an offer price exists, the normal trade price is struck through and the offer
            // is shown beside it.
            var tradeStyle = "prod-trade " + (SelectedItem.TradeOfferPrice > 0m ? "strikethrough" : "");
            // A null BoxPrice counts as 0 here, but the block that shows this text requires a
            // non-null BoxPrice.
            var boxSaving = SelectedItem.TradePrice <= 0m
                ? ""
                : $"Save {1m - SelectedItem.BoxPrice.GetValueOrDefault(0.0m) / SelectedItem.TradePrice:P0}";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page-full");
            builder.AddAttribute(2, "style", "min-width: 100%; background-color: white");
            builder.AddAttribute(3, CssScope);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "page image-table mt2 pl2 pr2");
            builder.AddAttribute(6, CssScope);

            builder.OpenComponent<ImageViewer>(7);
            builder.AddAttribute(8, "Images", selectedItemImages);
            builder.CloseComponent();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "details");
            builder.AddAttribute(11, CssScope);

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, CssScope);

            builder.OpenElement(14, "h2");
            builder.AddAttribute(15, "class", "mt0 mb0");
            builder.AddAttribute(16, CssScope);
            builder.AddContent(17, title);
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "flex-numbers");
            builder.AddAttribute(20, CssScope);
            // Spinners read the cached price fields set by SetNumberSpinnerValues rather than
            // SelectedItem, so they change only when those fields are refreshed.
            AddNumberSpinner(builder, 21, retailPrice, "£", "#,##0.00", "prod-retail");
            builder.AddMarkupContent(22, $"<span class=\"retail-price-text\" {CssScope}>SSP</span>");
            builder.CloseElement();

            if (isTrade && isDealer)
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "flex-numbers");
                builder.AddAttribute(25, CssScope);

                if (SelectedItem.TradeOfferPrice > 0m)
                {
                    AddNumberSpinner(builder, 26, tradeOfferPrice, "£", "#,##0.00", "prod-trade");
                }

                AddNumberSpinner(builder, 27, tradePrice, "£", "#,##0.00", tradeStyle);
                builder.AddMarkupContent(28, $"<span class=\"trade-price-text\" {CssScope}>ex VAT Trade</span>");

                if (SelectedItem.TradeOfferPrice > 0m)
                {
                    builder.OpenElement(29, "span");
                    builder.AddAttribute(30, "class", "trade-price price-offer");
                    builder.AddAttribute(31, CssScope);
                    builder.AddContent(32, tradeSaving);
                    builder.CloseElement();
                }

                builder.CloseElement();

                // Quantity-break offers are listed only when the selected variant has no offer
                // price.
                if (tradeOfferPrice == 0m)
                {
                    builder.OpenElement(33, "div");
                    builder.AddAttribute(34, "class", "flex-qty-breaks");
                    builder.AddAttribute(35, CssScope);

                    foreach (var quantityBreak in quantityBreakDiscounts)
                    {
                        // Only breaks that beat the account's group discount are shown. With a
                        // group discount of 0.05 and breaks at 0.05 and 0.10, only the 0.10 line
                        // appears, formatted as "10%". A null group discount counts as 0.
                        if ((productGroupDiscount?.Discount ?? 0m) < quantityBreak.Discount)
                        {
                            builder.OpenElement(36, "span");
                            builder.AddAttribute(37, CssScope);
                            builder.AddContent(38,
                                $"Buy {quantityBreak.QuantityBreak} or more and receive a {quantityBreak.Discount:0%} discount. ");
                            builder.CloseElement();
                        }
                    }

                    builder.CloseElement();
                }
            }

            // The box price shows only when both box fields are set and the box price beats the
            // offer price. With no offer, decimal.MaxValue makes any box price qualify. For
            // example, offer 40 with box 38 shows; box 42 hides.
            if (SelectedItem.BoxPrice != null && SelectedItem.BoxQuantity != null &&
                SelectedItem.BoxPrice < (SelectedItem.TradeOfferPrice == 0m ? decimal.MaxValue : SelectedItem.TradeOfferPrice) &&
                isTrade && isDealer)
            {
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "flex-numbers mt2");
                builder.AddAttribute(41, CssScope);
                AddNumberSpinner(builder, 42, boxPrice ?? 0.0m, "£", "#,##0.00", "trade-price");
                builder.AddMarkupContent(43, $"<span class=\"trade-price-text\" {CssScope}>for</span>");
                AddNumberSpinner(builder, 44, boxQuantity ?? 0m, "", "0", "trade-price");
                builder.AddMarkupContent(45, $"<span class=\"trade-price-text\" {CssScope}>Box qty</span>");
                builder.OpenElement(46, "span");
                builder.AddAttribute(47, "class", "trade-price price-offer");
                builder.AddAttribute(48, CssScope);
                builder.AddContent(49, boxSaving);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            // Choosing a row in the options table assigns SelectedItem through its setter, which
            // reloads images, description and prices for that variant.
            builder.OpenComponent<OptionsTable>(50);
            builder.AddAttribute(51, "StockItems", Items);
            builder.AddAttribute(52, "IsTrade", isTrade);
            builder.AddAttribute(53, "SelectedItem", SelectedItem);
            builder.AddAttribute(54, "SelectedItemChanged",
                EventCallback.Factory.Create<StockItemPP>(this, (StockItemPP value) => { SelectedItem = value; }));
            builder.CloseComponent();

            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "button-container");
            builder.AddAttribute(57, CssScope);

            // This is only a warning; adding to the basket is still allowed when qty exceeds free
            // stock.
            if (qty > SelectedItem.FreeStock)
            {
                builder.AddMarkupContent(58, $"<span class=\"stock-qty-warning\" {CssScope}>Greater than quantity in stock</span>");
            }

            builder.OpenComponent<Icon>(59);
            builder.AddAttribute(60, "Name", Icons.Remove);
            builder.AddAttribute(61, "Focusable", true);
            builder.AddAttribute(62, "Fill", "var(--dark-grey)");
            builder.AddAttribute(63, "Class", "hover-blue hover-pointer");
            builder.AddAttribute(64, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveQty));
            builder.CloseComponent();

            builder.OpenElement(65, "input");
            builder.AddAttribute(66, "class", "qty-input");
            builder.AddAttribute(67, "type", "number");
            builder.AddAttribute(68, "min", "1");
            builder.AddAttribute(69, "max", "9999");
            // This is hand-written two-way binding. The value is formatted with the invariant
            // culture, oninput parses an int back into qty, and SetUpdatesAttributeName tells the
            // renderer the browser also changes "value", so it is diffed correctly.
            builder.AddAttribute(70, "value", BindConverter.FormatValue(qty, CultureInfo.InvariantCulture));
            builder.AddAttribute(71, "oninput",
                EventCallback.Factory.CreateBinder(this, (int value) => qty = value, qty, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(72, CssScope);
            builder.CloseElement();

            builder.OpenComponent<Icon>(73);
            builder.AddAttribute(74, "Name", Icons.Add);
            builder.AddAttribute(75, "Focusable", true);
            builder.AddAttribute(76, "Fill", "var(--dark-grey)");
            builder.AddAttribute(77, "Class", "hover-blue hover-pointer");
            builder.AddAttribute(78, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddQty));
            builder.CloseComponent();

            if (!addButtonBusy)
            {
                builder.OpenElement(79, "button");
                builder.AddAttribute(80, "class", "basket-button");
                builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddToBasket));
                builder.AddAttribute(82, CssScope);
                builder.AddContent(83, "Add To Basket");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(84,
                    $"<button class=\"basket-button\" {CssScope}><div class=\"lds-ellipsis\" {CssScope}>" +
                    $"<div {CssScope}></div><div {CssScope}></div><div {CssScope}></div><div {CssScope}></div></div></button>");
            }

            // These close, in order, the button container, the details column, the
            // image-and-details row and the full-width white section.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "page-full mt0 bgc-light-grey");
            builder.AddAttribute(87, "style", "min-width: 100%; border-top: 1px solid var(--grey)");
            builder.AddAttribute(88, CssScope);

            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "page mt0 pt1 pl2 pr2 pb2");
            builder.AddAttribute(91, CssScope);

            builder.OpenElement(92, "h1");
            builder.AddAttribute(93, CssScope);
            builder.AddContent(94, title);
            builder.CloseElement();

            builder.AddMarkupContent(95, $"<hr {CssScope}>");

            builder.OpenElement(96, "span");
            builder.AddAttribute(97, "ref", "span");
            // GetDescriptionText finds this span by this id through JS to read its rendered text.
            builder.AddAttribute(98, "id", "desc-span");
            builder.AddAttribute(99, CssScope);
            // The description HTML, after HtmlDescriptionAddClasses, is inserted as raw markup
            // rather than escaped text.
            builder.AddContent(100, (MarkupString)selectedDescription);
            builder.CloseElement();

            builder.OpenComponent<RangeView>(101);
            builder.AddAttribute(102, "Heading", "Customer's Also Bought");
            // Both range views get the page slug appended to their query URL, so they change with
            // the product.
            builder.AddAttribute(103, "QueryUrl", "api/product/get_bought_together/?url=" + Url);
            builder.CloseComponent();

            builder.OpenComponent<RangeView>(104);
            builder.AddAttribute(105, "Heading", "Also In Range");
            builder.AddAttribute(106, "QueryUrl", "api/product/get_also_in_range/?url=" + Url);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Wrapping each spinner in a region lets its inner sequence numbers run from 0 at every
        /// call site. The caller supplies one outer sequence number per call.
        /// </summary>
        private static void AddNumberSpinner(RenderTreeBuilder builder, int sequence,
            decimal number, string prefix, string format, string style)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<NumberSpinner>(0);
            builder.AddAttribute(1, "Number", number);
            builder.AddAttribute(2, "NumberPrefix", prefix);
            builder.AddAttribute(3, "NumberFormat", format);
            builder.AddAttribute(4, "NumberStyle", style);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // OnInitializedAsync runs once per component instance. Clearing prevUrl makes the
            // first OnParametersSetAsync always load.
            var user = (await AuthStateTask).User;

            prevUrl = null;

            if (user.Identity.IsAuthenticated)
            {
                if (user.IsInRole(nameof(CurrentUserRole.Admin)) ||
                    user.IsInRole(nameof(CurrentUserRole.TradeUser)))
                {
                    accountInfo = await http.GetFromJsonAsync<AccountInfo>("api/account/get_account_info");
                }
                else
                {
                    accountInfo = null;
                }
            }
            else
            {
                accountInfo = null;
            }

            // The timer is created here, before any selection can call Start. When it fires, it
            // re-applies the spinner values and re-renders.
            timer = new System.Timers.Timer(300);
            timer.AutoReset = false;
            timer.Elapsed += (o, e) =>
            {
                SetNumberSpinnerValues();
                StateHasChanged();
            };
        }

        /// <summary>
        /// These hold the values shown by the spinners. tradePrice already includes the
        /// product-group discount; the others are copied from the selected item.
        /// </summary>
        private decimal retailPrice;
        private decimal tradePrice;
        private decimal tradeOfferPrice;
        private decimal? boxPrice;
        private decimal? boxQuantity;

        /// <summary>
        /// Holds the slug last fully loaded. A parameter change that keeps the same Url, such as a
        /// new ItemId alone, returns early and keeps the current selection.
        /// </summary>
        private string? prevUrl;

        protected override async Task OnParametersSetAsync()
        {
            if (prevUrl == Url)
                return;

            long itemId = default;
            // A non-numeric ItemId is dropped and the browser is sent to the bare product URL.
            // When ItemId is null, itemId stays 0 and is not used.
            if (ItemId != null && !long.TryParse(ItemId, out itemId))
            {
                ItemId = null;
                nav.NavigateTo($"/product/{Url}/");
            }

            Items = await pubHttp.Client.GetFromJsonAsync<List<StockItemPP>>($"api/product?url={Url}");

            // fix the lack of deterministic ordering in the SQL queries
            var sizeComparer = new Util.SizeComparer();
            // LINQ OrderBy is a stable sort and each call re-sorts the whole list, so the last
            // call sets the primary key. The result orders by MatrixOption1, then ties by
            // MatrixOption2, then by MatrixOption3.
            Items = Items.OrderBy(i => i.MatrixOption3, sizeComparer)
                .OrderBy(i => i.MatrixOption2, sizeComparer)
                .OrderBy(i => i.MatrixOption1, sizeComparer).ToList();

            // A not-found product still records the Url, so the same slug isn't fetched again, and
            // the loader is cleared.
            if (Items.Count == 0)
            {
                loading = false;
                prevUrl = Url;
                return;
            }

            if (ItemId != null)
            {
                // An ID that parses but matches no variant is also dropped with a redirect to the
                // bare URL.
                var item = Items.FirstOrDefault(i => i.ID == itemId);
                if (item == null)
                {
                    ItemId = null;
                    nav.NavigateTo($"/product/{Url}/");
                }
            }

            // Selection order is the requested ID first, then the first variant with free stock,
            // and otherwise the first variant in the sorted list.
            if (ItemId != null)
            {
                // Each assignment also starts SelectedItemChanged without waiting, so the image
                // and description loads below may overlap its own requests for the same ID.
                SelectedItem = Items.First(i => i.ID == itemId);
            }
            else if (Items.Any(i => i.FreeStock > 0))
            {
                SelectedItem = Items.First(i => i.FreeStock > 0);
            }
            else
            {
                SelectedItem = Items[0];
            }

            selectedItemImages = await GetStockItemImagesAsync(SelectedItem.StockItemID);
            selectedDescription = await GetDescriptionAsync(SelectedItem.StockItemID);

            productGroupDiscount = await http.GetJsonOrNull<ProductGroupDiscount>(
                $"api/account/get_product_group_discount?product_group_id={SelectedItem.ProductGroupID}");

            var quantityBreakDiscounts =  
                await http.GetJsonResult<List<QuantityBreakDiscount>>(
                    $"api/account/get_quantity_break_discounts/?product_group_id={SelectedItem.ProductGroupID}");

            // An error result becomes an empty list, so no quantity-break lines are shown.
            this.quantityBreakDiscounts = quantityBreakDiscounts.Match(r => r, e => new());

            SetNumberSpinnerValues();

            // Prices and auth flags must be ready before loading is cleared, so the first full
            // render shows the right price blocks.
            await GetAuthState();

            loading = false;

            StateHasChanged();

            // The description text can only be read after the render above has put the new
            // description into the span. The second render then updates the meta tag.
            selectedDescriptionText = await GetDescriptionText();

            StateHasChanged();

            // These requests aren't awaited; they only fetch the zoom images ahead of use.
            PreloadImages(selectedItemImages);

            // prevUrl is set last, so an exception earlier leaves it unset and the next parameter
            // set tries again.
            prevUrl = Url;
        }

        private void PreloadImages(List<StockItemImage> images)
        {
            foreach (var image in images)
            {
                pubHttp.Client.GetAsync("content/images/zoom/" + image.ImageFile);
            }
        }

        /// <summary>
        /// isTrade also accepts TradeBrowser, which AddToBasket does not, so that role sees trade
        /// prices but cannot add to the basket. The account info fetched here stays local and
        /// doesn't replace the field.
        /// </summary>
        private async Task GetAuthState()
        {
            var user = (await AuthStateTask).User;

            isTrade = false;
            isDealer = false;

            if (user.Identity.IsAuthenticated)
            {
                isTrade = user.IsInRole(nameof(CurrentUserRole.Admin)) ||
                          user.IsInRole(nameof(CurrentUserRole.TradeUser)) ||
                          user.IsInRole(nameof(CurrentUserRole.TradeBrowser));

                var accountInfo = await http.GetFromJsonAsync<AccountInfo>("api/account/get_account_info");

                // The dealer match is taken against the item selected at this moment.
                isDealer = Helpers.DealerCodeMatch(accountInfo, SelectedItem);
            }
        }

        private void AddQty()
        {
            // Clamped at 9999 to match the input's max attribute.
            qty = qty >= 9999 ? 9999 : qty + 1;
        }

        private void RemoveQty()
        {
            // Clamped at 1 to match the input's min attribute.
            qty = qty <= 1 ? 1 : qty - 1;
        }

        private void SetNumberSpinnerValues()
        {
            retailPrice = SelectedItem.RetailPrice;
            // A null discount makes 1 − discount null, so the multiplier falls back to 1. For
            // example, 49.99 × (1 − 0.1) = 44.991, which rounds to 44.99. Math.Round here uses
            // banker's rounding, so 10.125 becomes 10.12.
            tradePrice = Math.Round(SelectedItem.TradePrice *
                ((1m - productGroupDiscount?.Discount) ?? 1m), 2);
            tradeOfferPrice = SelectedItem.TradeOfferPrice;
            boxPrice = SelectedItem.BoxPrice;
            boxQuantity = SelectedItem.BoxQuantity;
        }

        StockItemPP _selectedItem;

        /// <summary>
        /// Every assignment, even of the same item, reruns SelectedItemChanged.
        /// </summary>
        public StockItemPP SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                SelectedItemChanged();
            }
        }

        /// <summary>
        /// As async void, the setter can't await it. It runs up to its first incomplete await, then
        /// finishes later, re-rendering twice: once with images, description and prices, and once
        /// with the description text.
        /// </summary>
        private async void SelectedItemChanged()
        {
            selectedItemImages = await GetStockItemImagesAsync(SelectedItem.StockItemID);
            selectedDescription = await GetDescriptionAsync(SelectedItem.StockItemID);
            SetNumberSpinnerValues();
            StateHasChanged();
            
            // After the first render the one-shot timer is started. After 300 ms it re-applies the
            // same spinner values and renders again.
            timer.Start();

            selectedDescriptionText = await GetDescriptionText();

            StateHasChanged();
        }

        private async Task<List<StockItemImage>?> GetStockItemImagesAsync(long stockItemId)
        {
            // A cache hit returns immediately with no request.
            if (imageCache.TryGetValue(stockItemId, out var value))
                return value;

            value = await pubHttp.Client.GetFromJsonAsync<List<StockItemImage>>(
                $"api/product/get_images/?stock_item_id={SelectedItem.StockItemID}");

            // The check is needed because another call for the same ID may have filled the entry
            // during the await, and Add throws on a duplicate key.
            if (!imageCache.ContainsKey(stockItemId))
                imageCache.Add(stockItemId, value);

            return value;
        }

        private async Task<string?> GetDescriptionAsync(long stockItemId)
        {
            if (descriptionCache.TryGetValue(stockItemId, out var value))
                return value;

            var description = await pubHttp.Client.GetStringAsync(
                $"api/product/get_description/?stock_item_id={SelectedItem.StockItemID}");

            value = htmlHelpers.HtmlDescriptionAddClasses(description);

            // Null or empty results aren't stored, so the next selection of that ID requests the
            // description again.
            if (!descriptionCache.ContainsKey(stockItemId) && !String.IsNullOrEmpty(value))
                descriptionCache.Add(stockItemId, value);

            return value;
        }

        private async Task<string?> GetDescriptionText()
        {
            // Calls a page-level JS function with the span's id. Line breaks become spaces and
            // double quotes are removed, so 'Light\nfast "pro"' becomes 'Light fast pro', keeping
            // the text usable as a meta attribute.
            return (await js.InvokeAsync<string>("getInnerText", "desc-span"))
                .Replace("\r\n", " ")
                .Replace("\n", " ")
                .Replace("\"", "");
        }

        private async Task AddToBasket()
        {
            // The checks run in order: not logged in shows the retail prompt; a wrong role or a
            // dealer-code mismatch only shows a notification. The busy flag is set only after all
            // three pass.
            var user = (await AuthStateTask).User;
            var authState = await asp.GetAuthenticationStateAsync();

            if (!user.Identity.IsAuthenticated)
            {
                sd.ShowNotifiction("Not logged in", "Item could not be added to basket.");
                ShowRetailPrompt();
                return;
            }

            if (!authState.User.IsInRole(nameof(CurrentUserRole.Admin)) &&
                !authState.User.IsInRole(nameof(CurrentUserRole.TradeUser)))
            {
                sd.ShowNotifiction("Not Authorized", "Item could not be added to basket.");
                return;
            }

            // This uses the accountInfo loaded once at initialisation. It is null for anyone who
            // is not Admin or TradeUser, and those users are already turned away above.
            if (!Helpers.DealerCodeMatch(accountInfo, SelectedItem))
            {
                sd.ShowNotifiction("Not Authorized", "Item could not be added to basket.");
                return;
            }

            addButtonBusy = true;
            StateHasChanged();

            // The basket total is compared before and after the request. The notification appears
            // only when the total changed.
            var basketQty = sd.Basket.BasketItems.Sum(i => i.Qty);

            if (authState.User.IsInRole(nameof(CurrentUserRole.Admin)) ||
                authState.User.IsInRole(nameof(CurrentUserRole.TradeUser)))
            {
                sd.Basket = await http.GetFromJsonAsync<BasketClient>($"api/basket/add_to_basket/?item_id={SelectedItem.ID}&qty={qty}");
            }
            else
            {
                sd.ShowNotifiction("Not Authorized", "Item could not be added to basket.");
                return;
            }

            var basketQty2 = sd.Basket.BasketItems.Sum(i => i.Qty);

            if (basketQty != basketQty2)
                sd.ShowNotifiction("Item Added To Basket", $"There'{(basketQty2 > 1 ? "re" : "s")} now {basketQty2} item{(basketQty2 > 1 ? "s" : "")} in your basket.");

            addButtonBusy = false;
            StateHasChanged();
        }

        private void ShowRetailPrompt()
        {
            // The item code is escaped as a search term on the retail site and reused for the
            // dialog link and the Yes action.
            var retailLink = "https://shop.retailer.example/facetresults.aspx?Term=" + Uri.EscapeDataString(SelectedItem.Code);

            // Yes opens the retail search in a new tab through JS window.open. No has no callback,
            // so it only closes the dialog.
            var info = new DialogInfo
            {
                Title = "Not Logged In",
                Buttons = DialogButtons.Yes | DialogButtons.No,
                Message = $"<p>You are currently browsing our B2B site and are not signed in. " +
                    $"Please sign in to add items to your basket.</p>\r\n" +
                    $"<p>Or, you can search for this item on our retail site by clicking here: " +
                    $"<a href='{retailLink}' target='_blank'>shop.retailer.example</a></p>\r\n" +
                    $"<p>Search for this item on our retail site?</p>",

                OkYesCallback = async () =>
                {
                    await js.InvokeVoidAsync(
                        "open", retailLink, "_blank");
                },
                CancelNoCallback = null
            };

            sd.ShowModalDialog(info);
        }
    }
}
