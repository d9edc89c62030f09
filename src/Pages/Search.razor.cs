/*
 * Runs a product search page. On each parameter change it queries the search API when the search
 * text or title differs from the last run. It then builds facet and brand filter options from the
 * results, applies any selection carried in the URL query, and filters the item list in memory. A
 * filter change from either FacetFilter instance refilters the items, recomputes which options
 * remain reachable, and rewrites the query string in place. Browser width, read through JS on
 * first render and updated by a static resize event, picks the layout and how many cards fit in a
 * row. Facets, option values and brand options carry a three-state IsChecked flag that filtering,
 * URL building and rendering all share.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.JSInterop;
using Website.Client.Services;
using Website.Client.Shared;
using Website.Shared;
using Website.Shared.Facets;

namespace Website.Client.Pages;

/// <summary>
/// All four routes share the same logic. Title and Facets are bound only on the longer /search
/// routes; /products supplies SearchText alone.
/// </summary>
[Layout(typeof(MainLayout))]
[Route("/search/{SearchText}")]
[Route("/search/{SearchText}/{Title}")]
[Route("/search/{SearchText}/{Title}/{Facets}")]
[Route("/products/{SearchText}")]
public class Search : ComponentBase, IDisposable
{

    #region Dependencies

    /// <summary>
    /// privHttp carries the account-info call and pubHttp.Client carries the search query; they are
    /// separate injected clients.
    /// </summary>
    [Inject] private HttpClient privHttp { get; set; } = default!;
    [Inject] AuthenticationStateProvider asp { get; set; } = default!;
    [Inject] private SessionData sessionData { get; set; } = default!;
    [Inject] private NavigationManager nav { get; set; } = default!;
    [Inject] private IJSRuntime js { get; set; } = default!;
    [Inject] private HtmlHelpers htmlHelpers { get; set; } = default!;
    [Inject] private FacetStore facetStore { get; set; } = default!;
    [Inject] private PublicHttp pubHttp { get; set; } = default!;

    #endregion

    #region User Input
    /// <summary>
    /// Number of cards per virtualized row. It stays 1 until the first browser size read, then is
    /// recomputed on every resize.
    /// </summary>
    private int itemsPerRow = 1;
    /// <summary>
    /// Kept equal to 100 / itemsPerRow and handed to every card; for example, 3 per row gives
    /// 33.33.
    /// </summary>
    private float widthPc = 100f;
    /// <summary>
    /// Browser width in pixels above which the filter sits in a fixed side column instead of a
    /// toggled overlay.
    /// </summary>
    private int widthThreshold = 500;
    private List<long> checkedFacets = new List<long>();

    private bool firstRun = true;
    private string actualTitle = "Search Results";

    /// <summary>
    /// DoSearchAsync treats this as non-null; Uri.EscapeDataString throws on null.
    /// </summary>
    [Parameter] public string? SearchText { get; set; }
    /// <summary>
    /// Passed unchanged to both FacetFilter instances as their SelectionString.
    /// </summary>
    [Parameter] public string? Facets { get; set; } = string.Empty;
    [Parameter] public string? Title { get; set; } = string.Empty;
    #endregion

    /// <summary>
    /// Cleared at the end of every OnParametersSetAsync and rendered as the class of an empty
    /// marker div.
    /// </summary>
    private bool loading = true;

    #region State

    /// <summary>
    /// Null means the search has not returned yet and the loader shows. An empty list shows the
    /// no-results message.
    /// </summary>
    private List<StockItemSR>? items = null;
    /// <summary>
    /// The subset actually rendered. When no filter is active, it is the same list object as items.
    /// </summary>
    private List<StockItemSR>? filteredItems = null;
    private FacetPackage? facetPackage;
    /// <summary>
    /// SearchText and Title as of the last parameter set, compared to decide whether to search
    /// again.
    /// </summary>
    private string prevSt = "";
    private string? prevTitle = "";
    /// <summary>
    /// One option per distinct brand in the results, in name order.
    /// </summary>
    private List<FilterOption>? brandOptions;
    /// <summary>
    /// Set on first render and by ResizeEnded. The render reads it only once items is non-null.
    /// </summary>
    private SizePos browserSize = null!;
    /// <summary>
    /// Toggled by both arrow buttons to show or hide the overlay filter on narrow screens.
    /// </summary>
    private bool filterVisible = false;
    private bool authorized = false;
    private bool usingProductsRoute = false;
    private AccountInfo? accountInfo;

    #endregion

    /// <summary>
    /// Renders a loader while items is null and a no-results message for an empty list; otherwise
    /// the layout depends on wide. Above widthThreshold the FacetFilter sits in a side column. At
    /// or below it, a « button opens an overlay FacetFilter that a » button closes. Either filter's
    /// Changed callback runs HandleClick. Cards go through VirtualizeRows with itemsPerRow per row.
    /// The loading marker div and the page title are emitted in every case.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (items == null)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "loader-container");
            __builder.AddAttribute(2, "b-70vnz3ko5t");
            __builder.OpenComponent<Website.Client.Shared.Loader>(3);
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        else
        {
            if (items.Count() == 0)
            {
                __builder.AddMarkupContent(4, "<div class=\"page-full pad2\" b-70vnz3ko5t><p b-70vnz3ko5t>No results found.</p></div>");
            }
            else
            {
                // Strictly greater, so a width of exactly 500 gets the narrow layout.
                var wide = browserSize.Width > widthThreshold;
           
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "page-full" + (wide ? " search-grid" : ""));
                __builder.AddAttribute(7, "style", "flex-direction: column");
                __builder.AddAttribute(8, "b-70vnz3ko5t");
            
                if (wide)
                {
                    __builder.OpenElement(9, "div");
                    __builder.AddAttribute(10, "class", "side");
                    __builder.AddAttribute(11, "b-70vnz3ko5t");
               
                    __builder.OpenElement(12, "div");
                    __builder.AddAttribute(13, "class", "filter-container mt2");
                    __builder.AddAttribute(14, "b-70vnz3ko5t");
                    __builder.AddMarkupContent(15, "<div class=\"heading\" b-70vnz3ko5t>Filter</div>\r\n                    ");
                    __builder.OpenElement(16, "div");
                    __builder.AddAttribute(17, "class", "scroller");
                    __builder.AddAttribute(18, "b-70vnz3ko5t");
                    __builder.OpenComponent<Website.Client.Shared.FacetFilter>(19);
                    __builder.AddAttribute(20, "FacetPack", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Website.Shared.Facets.FacetPackage?>(facetPackage));
                    __builder.AddAttribute(21, "Brands", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<List<Website.Shared.Facets.FilterOption>?>(brandOptions));
                    __builder.AddAttribute(22, "StockItems", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<List<StockItemSR>?>(filteredItems));
                    __builder.AddAttribute(23, "Changed", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, async e => { await HandleClick(); })));
                    __builder.AddAttribute(24, "SelectionString", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(Facets));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }

                __builder.OpenElement(25, "div");
                __builder.AddAttribute(26, "class", "search-items mt2");
                __builder.AddAttribute(27, "b-70vnz3ko5t");
                
                if (!wide)
                {
                    __builder.OpenElement(28, "button");
                    __builder.AddAttribute(29, "class", "show-filter");
                    __builder.AddAttribute(30, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ShowFilterButtonClicked));
                    __builder.AddAttribute(31, "b-70vnz3ko5t");
                    __builder.AddContent(32, "«");
                    __builder.CloseElement();
                }

                if (!string.IsNullOrEmpty(actualTitle))
                {
                    __builder.OpenElement(33, "h1");
                    __builder.AddAttribute(34, "class", "title");
                    __builder.AddAttribute(35, "b-70vnz3ko5t");
                    __builder.AddContent(36, actualTitle);
                    __builder.CloseElement();
                }
                // Every card gets the same authorized flag, account info and widthPc, so all cards
                // in a row share one width.
                __Blazor.Website.Client.Pages.Search.TypeInference.CreateVirtualizeRows_0<Website.Shared.StockItemSR>(__builder, 37, 38, filteredItems, 39, itemsPerRow, 40, (Microsoft.AspNetCore.Components.RenderFragment<Website.Shared.StockItemSR>)((Website.Shared.StockItemSR context) => (__builder2) => {
                    __builder2.OpenComponent<Website.Client.Shared.ItemCard>(41);
                        __builder2.AddAttribute(42, "StockItem", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Website.Shared.StockItemSR>(context));
                        __builder2.AddAttribute(43, "Authorized", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(authorized));
                        __builder2.AddAttribute(44, "AccountInfo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Website.Shared.AccountInfo?>(accountInfo));
                        __builder2.AddAttribute(45, "WidthPc", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<float>(widthPc));
                    __builder2.CloseComponent();
                    }));

                if (!wide)
                {
                    __builder.OpenElement(46, "div");
                    // The shown class is appended only while filterVisible is true.
                    __builder.AddAttribute(47, "class", "filter-small-conatiner " + (filterVisible ? "filter-small-shown" : ""));
                    __builder.AddAttribute(48, "b-70vnz3ko5t");
                    __builder.OpenElement(49, "div");
                    __builder.AddAttribute(50, "class", "scroller");
                    __builder.AddAttribute(51, "b-70vnz3ko5t");
                    __builder.OpenComponent<Website.Client.Shared.FacetFilter>(52);
                    __builder.AddAttribute(53, "FacetPack", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Website.Shared.Facets.FacetPackage?>(facetPackage));
                    __builder.AddAttribute(54, "Brands", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<List<Website.Shared.Facets.FilterOption>?>(brandOptions));
                    __builder.AddAttribute(55, "StockItems", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<List<StockItemSR>?>(filteredItems));
                    __builder.AddAttribute(56, "Changed", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, async e => { await HandleClick(); })));
                    __builder.AddAttribute(57, "SelectionString", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(Facets));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(58, "\r\n                    ");
                    __builder.OpenElement(59, "button");
                    __builder.AddAttribute(60, "class", "filter-toggle-button");
                    __builder.AddAttribute(61, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ShowFilterButtonClicked));
                    __builder.AddAttribute(62, "b-70vnz3ko5t");
                    __builder.AddContent(63, "»");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }

                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        __builder.OpenElement(64, "div");
        __builder.AddAttribute(65, "class", loading ? "loading" : "loaded");
        __builder.AddAttribute(66, "b-70vnz3ko5t");
        __builder.CloseElement();
        __builder.AddMarkupContent(67, "\r\n");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(68);
        __builder.AddAttribute(69, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddContent(70, "Cyralor B2B - ");
            // The title text follows actualTitle, which the search response sets.
            __builder2.AddContent(71, actualTitle);
        }));
        __builder.CloseComponent();
    }
    /// <summary>
    /// Subscribes to a static event. Dispose removes the handler; otherwise the static event would
    /// keep this component reachable and keep calling StateHasChanged on it after it leaves the
    /// page.
    /// </summary>
    protected override void OnInitialized()
    {
        ScrollListener.ResizeEnded += ResizeEnded;
    }

    /// <summary>
    /// Dimensions are fetched only after the first render, so until then the layout uses the
    /// defaults of one card per row at 100%. No render is requested here.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            browserSize = await js.InvokeAsync<SizePos>("getBrowserDims");
            itemsPerRow = CalcItemsPerRow(browserSize);
            widthPc = 100f / itemsPerRow;
        }
    }

    /// <summary>
    /// Runs on first load and whenever route parameters are set again. That includes the same-page
    /// navigation that HandleClick makes.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        var path = nav.ToAbsoluteUri(nav.Uri).AbsolutePath.ToLower();
        usingProductsRoute = path.StartsWith("/products");

        // Authentication state and account info are fetched on every parameter set, not only when
        // the search changes. A failed account call leaves accountInfo null through the Match
        // error branch.
        var authstate = await this.asp.GetAuthenticationStateAsync()!;
        var ai = await HttpExtensions.GetJsonResult<AccountInfo?>(privHttp, "api/account/get_account_info");
        this.accountInfo = ai.Match(ai => ai, e => null);

        // Holding any one of the three roles marks the user as authorized for the item cards.
        authorized = authstate.User.IsInRole("Admin") 
            || authstate.User.IsInRole("TradeUser") 
            || authstate.User.IsInRole("TradeBrowser"); 

        // Searching, URL selection and filtering run only when SearchText or Title changed, so a
        // query-string-only change keeps the current items and checked states. The order matters:
        // DoSearchAsync builds facetPackage and brandOptions, ProcessQueryString needs them to
        // mark selections, and FilterItemsAsync reads those marks.
        if (SearchText != prevSt || Title != prevTitle)
        {
            await DoSearchAsync();
            ProcessQueryString();
            await FilterItemsAsync();
        }
        prevSt = SearchText!;
        prevTitle = Title;

        // Cleared even when no search ran, then a render is requested.
        loading = false;
        StateHasChanged();
    }

    protected async Task DoSearchAsync()
    {
        // Both values are percent-escaped so characters such as & or spaces stay inside their own
        // parameter. A null Title becomes empty.
        string encodedText = Uri.EscapeDataString(SearchText!);
        string encodedTitle = Uri.EscapeDataString(Title ?? string.Empty);
       
        var searchResult = await pubHttp.Client.GetFromJsonAsync<SearchResults>($"api/search?search_text={encodedText}&title={encodedTitle}");

        // The results are copied into a new list, and filteredItems starts as that same list, so
        // the first render shows everything.
        this.items = new List<StockItemSR>(searchResult!.Items);
        this.actualTitle = searchResult.Title;
        filteredItems = items;

        facetPackage = await facetStore.GetFacetPackageAsync(items!);

        // Distinct then OrderBy gives one unchecked option per brand in name order; for example,
        // brands B, A, B become A, B.
        brandOptions = items!
            .Select(i => i.Brand)
            .Distinct()
            .OrderBy(i => i)
            .Select(i => new FilterOption { Name = i, IsChecked = false })
            .ToList();

        // A department or category that is the only one of its type is pre-checked before any URL
        // selection is applied.
        SelectSingleFacet(FacetType.Department);
        SelectSingleFacet(FacetType.Category);
    }

    /// <summary>
    /// Checks the facet only when exactly one facet of the given type exists. With zero or several,
    /// nothing changes.
    /// </summary>
    private void SelectSingleFacet (FacetType facetType)
    {
        var options = facetPackage!.Facets!
                     .Where(i => i.FacetType == facetType);
        if (options.Count() == 1)
            options.First().IsChecked = true;
    }

    /// <summary>
    /// Builds up to four parameters in the fixed order f, fon, fov, b. The first three hold the ids
    /// of checked facets, option names and option values; b holds escaped brand names. Items within
    /// a parameter are comma-separated, the last one of each list is followed by &amp;, and the
    /// final &amp; is trimmed before ? is prepended. Example: facets 4 and 9 plus brand A&amp;B
    /// give f=4,9&amp; then b=A%26B&amp;, ending as ?f=4,9&amp;b=A%26B. An empty state returns an
    /// empty string, so the URL gets no ?.
    /// </summary>
    private string BuildQueryString(FilterState fitlerState)
    {
        string queryString = "";
        if (fitlerState.CheckedFacets.Count > 0)
        {
            queryString += "f=";
            foreach (var option in fitlerState.CheckedFacets)
                queryString += option.Id.ToString() + ((fitlerState.CheckedFacets.Last() == option) ? "&" : ",");
        }
        if (fitlerState.CheckedFacetOptionNames.Count > 0)
        {
            queryString += "fon=";
            foreach (var option in fitlerState.CheckedFacetOptionNames)
                queryString += option.Id.ToString() + ((fitlerState.CheckedFacetOptionNames.Last() == option) ? "&" : ",");
        }
        if (fitlerState.CheckedFacetOptionValues.Count > 0)
        {
            queryString += "fov=";
            foreach (var option in fitlerState.CheckedFacetOptionValues)
                queryString += option.Id.ToString() + ((fitlerState.CheckedFacetOptionValues.Last() == option) ? "&" : ",");
        }
        if (fitlerState.CheckedBrands.Count > 0)
        {
            queryString += "b=";
            foreach (var option in fitlerState.CheckedBrands)
                queryString += Uri.EscapeDataString(option.Name ?? string.Empty) + ((fitlerState.CheckedBrands.Last() == option) ? "&" : ",");
        }
        queryString = queryString.EndsWith("&") ? queryString.Substring(0, queryString.Length - 1) : queryString;
        queryString = !string.IsNullOrEmpty(queryString) ? "?" + queryString : queryString;
        return queryString;
    }

    /// <summary>
    /// Applies a selection from the current URL query to the options DoSearchAsync built. With no
    /// query at all it returns before touching anything, so the single-facet pre-checks stay. f,
    /// fon and fov are parsed as id lists; b is compared as one whole value.
    /// </summary>
    private void ProcessQueryString()
    { 
        var uri = nav.ToAbsoluteUri(nav.Uri);

        var brand = "";
        var facets = new List<long>();
        var options = new List<long>();
        var values = new List<long>();

        var query = QueryHelpers.ParseQuery(uri.Query);
        var entries = query.Count;
        if (entries == 0)
            return;
        if (query.TryGetValue("b", out var brandParam))
            brand = Convert.ToString(brandParam)!;
        if (query.TryGetValue("f", out var facetsParam))
            facets = ExtractIds(Convert.ToString(facetsParam)!);
        if (query.TryGetValue("fon", out var optionsParam))
            options = ExtractIds(Convert.ToString(optionsParam)!);
        if (query.TryGetValue("fov", out var valuesParam))
            values = ExtractIds(Convert.ToString(valuesParam)!);

        // Every brand option is overwritten here, so only a brand whose name equals b, ignoring
        // case, ends up checked.
        foreach (var brandOption in brandOptions!)
            brandOption.IsChecked = brandOption.Name.ToLower() == brand.ToLower();

        // Facets, option names and option values are only ever set to true here. Entries absent
        // from the query keep their current state, including pre-checks.
        foreach (var facet in facetPackage!.Facets!)
        {
            if (facets.Contains(facet.Id))
                facet.IsChecked = true;
        }
        foreach (var facetOption in facetPackage.FacetOptionNames!)
        {
            if (options.Contains(facetOption.Id))
                facetOption.IsChecked = true;
        }
        foreach (var facetValue in facetPackage.FacetOptionValues!)
        {
            if (values.Contains(facetValue.Id))
                facetValue.IsChecked = true;
        }
    }

    /// <summary>
    /// Splits on commas, trims each part and keeps only parts that parse as long. For example, "3,
    /// x,7" yields 3 and 7, and input with no numeric parts yields an empty list.
    /// </summary>
    private List<long> ExtractIds (string csv)
    {
        var ids = new List<long>();
        var parts = csv.Split(',').Select(i => i.Trim());
        foreach (var part in parts)
        {
            if (long.TryParse(part, out var id))
                ids.Add(id);
        }
        return ids;
    }

    /// <summary>
    /// Collects entries whose IsChecked is exactly true. False and null entries are left out, so
    /// the URL records only explicit selections.
    /// </summary>
    private FilterState GetFilterState()
    {
        var fitlerState = new FilterState
        {
            CheckedFacets = facetPackage!
                .Facets!
                .Where(i => i.IsChecked == true)
                .ToList(),
            CheckedFacetOptionNames = facetPackage
                .FacetOptionNames!
                .Where(i => i.IsChecked == true)
                .ToList(),
            CheckedFacetOptionValues = facetPackage
                .FacetOptionValues!
                .Where(i => i.IsChecked == true)
                .ToList(),
            CheckedBrands = brandOptions!
                .Where(i => i.IsChecked == true)
                .ToList()
        };
        return fitlerState;
    }



    /// <summary>
    /// Returns the path without its leading slash and without the query; for example,
    /// /search/bolts?f=4 gives search/bolts. NavigateTo resolves this against the base URI, and the
    /// new query replaces the old one entirely.
    /// </summary>
    private string GetCurrentPath()
    {
        var uri = nav.ToAbsoluteUri(nav.Uri);
        var path = uri.AbsolutePath;
        path = path.StartsWith("/") ? path.Substring(1, path.Length - 1) : path;
        return path;
    }

    

    private void ShowFilterButtonClicked ()
    {
        filterVisible = !filterVisible;
    }

    /// <summary>
    /// StateHasChanged is needed because a plain C# event handler is not a Blazor UI callback, so
    /// no render would follow on its own.
    /// </summary>
    private void ResizeEnded (object? o, SizePos e)
    {
        this.browserSize = e;
        itemsPerRow = CalcItemsPerRow(e);
        widthPc = 100f / itemsPerRow;
        StateHasChanged();
    }

    /// <summary>
    /// Subtracts 306 from the width, divides by 300 and rounds to nearest with midpoints going to
    /// even, then clamps to at least 1. Examples: 1200 gives 2.98, so 3; 1056 gives 2.5, so 2; 1356
    /// gives 3.5, so 4; 500 gives 0.65, so 1; widths below 306 go negative and clamp to 1.
    /// </summary>
    private int CalcItemsPerRow(SizePos size)
    {
        return Math.Max((int)Math.Round((size.Width - 306f) / 300f, 0), 1);
    }

    public void Dispose()
    {
        ScrollListener.ResizeEnded -= ResizeEnded;
    }

    /// <summary>
    /// Filtering runs first because DisableOptions also resets option states, and the URL is built
    /// from those updated states. NavigateTo with replace true swaps the current history entry
    /// without a reload. Because SearchText and Title are unchanged, the resulting
    /// OnParametersSetAsync does not search again.
    /// </summary>
    private async Task HandleClick()
    {
        await FilterItemsAsync();

        var currentPath = GetCurrentPath();
        var filterState = GetFilterState();
        var qs = BuildQueryString(filterState);
        var url = currentPath + qs;

        nav.NavigateTo(url, false, true);
    }

    /// <summary>
    /// Does nothing until facetPackage exists. When no facet, option value, brand or discipline is
    /// checked, filteredItems points back to items; otherwise each item must pass FilterMatch. Only
    /// the first checked brand is used, and checked option names are not read here. DisableOptions
    /// then runs on the new subset.
    /// </summary>
    private async Task FilterItemsAsync()
    {
        if (facetPackage == null) return;
        
        var activeFacets = await Task.Run(() => facetPackage.Facets!
            .Where(i => i.IsChecked == true).ToList());
        var activeValues = await Task.Run(() => facetPackage.FacetOptionValues!
            .Where(i => i.IsChecked == true).ToList());
        var activeBrand = brandOptions!.FirstOrDefault(i => i.IsChecked == true);
        var activeDiscipline = await Task.Run(() => facetPackage.Facets!
            .FirstOrDefault(i => i.IsChecked == true && i.FacetType == FacetType.Discipline));



        if (activeFacets.Count() == 0 && activeValues.Count() == 0 && activeBrand == null && activeDiscipline == null)
        {
            this.filteredItems = items;
        }
        else
        {
            this.filteredItems = await Task.Run(() => this.items!
                .Where(i => FilterMatch(i, activeFacets, activeValues, activeBrand!, activeDiscipline!))
                .ToList());
        }

        DisableOptions();
    }

    /// <summary>
    /// Recomputes option states from the items now shown. A facet, option value or brand that no
    /// shown item references gets IsChecked null. A referenced one keeps true if already checked,
    /// or else becomes false. ToDictionary needs unique ids and names; brand names are unique
    /// because DoSearchAsync applied Distinct.
    /// </summary>
    private void DisableOptions()
    {
        var facets = facetPackage!.Facets!.ToDictionary(i => i.Id);
        var values = facetPackage.FacetOptionValues!.ToDictionary(i => i.Id);
        var brands = brandOptions!.ToDictionary(i => i.Name);

        var visibleFacets = new Dictionary<long, Facet>();
        var visibleValues = new Dictionary<long, FacetOptionValue>();
        var visibleBrands = new Dictionary<string, FilterOption>();

        // Each item contributes its discipline, department and category facets, up to three option
        // values each for department and category, and its brand.
        foreach (var item in filteredItems!)
        {
            AddFacetIfVisible(visibleFacets, item.DisciplineFacetID, facets);
            AddFacetIfVisible(visibleFacets, item.DeptFacetID, facets);
            AddFacetValueIfVisible(visibleValues, item.DeptFacetOptionValue0ID, values);
            AddFacetValueIfVisible(visibleValues, item.DeptFacetOptionValue1ID, values);
            AddFacetValueIfVisible(visibleValues, item.DeptFacetOptionValue2ID, values);
            AddFacetIfVisible(visibleFacets, item.CatFacetID, facets);
            AddFacetValueIfVisible(visibleValues, item.CatFacetOptionValue0ID, values);
            AddFacetValueIfVisible(visibleValues, item.CatFacetOptionValue1ID, values);
            AddFacetValueIfVisible(visibleValues, item.CatFacetOptionValue2ID, values);
            AddBrandIfVisible(visibleBrands, item.Brand!, brands);
        }

        // With an empty result the states are left as they were; otherwise every option would
        // become null.
        if (filteredItems.Count > 0)
        {
            // A checked facet that no shown item references also becomes null, which drops it from
            // GetFilterState and so from the URL.
            foreach (var facet in facetPackage.Facets)
            {
                if (!visibleFacets.ContainsKey(facet.Id))
                    facet.IsChecked = null;
                else if (!(facet.IsChecked ?? false))
                    facet.IsChecked = false;
            }
            foreach (var value in facetPackage.FacetOptionValues)
            {
                if (!visibleValues.ContainsKey(value.Id))
                    value.IsChecked = null;
                else if (!(value.IsChecked ?? false))
                    value.IsChecked = false;

            }
            foreach (var brandOption in brandOptions)
            {
                if (!visibleBrands.ContainsKey(brandOption.Name!))
                    brandOption.IsChecked = null;
                else if (!(brandOption.IsChecked ?? false))
                    brandOption.IsChecked = false;
            }
        } 
    }

    /// <summary>
    /// Adds each known brand once. Names missing from brandsDict are ignored, and repeat calls are
    /// skipped, since Dictionary.Add throws on a duplicate key.
    /// </summary>
    public static void AddBrandIfVisible (Dictionary<string, FilterOption> visibleBrands,
        string brand, Dictionary<string, FilterOption> brandsDict)
    {
        if (brandsDict.TryGetValue(brand, out var brandObject) && !visibleBrands.ContainsKey(brand))
            visibleBrands.Add(brand, brandObject);
    }

    /// <summary>
    /// A null id is replaced by -1 so the lookup gets a non-null key; it matches only if some facet
    /// has that id. The ContainsKey check stops a second item with the same facet from throwing on
    /// Add.
    /// </summary>
    public static void AddFacetIfVisible(Dictionary<long, Facet> visibleFacets,
        long? facetId, Dictionary<long, Facet> facetDict)
    {
        if (facetDict.TryGetValue(facetId ?? -1, out var facet) && !visibleFacets.ContainsKey(facetId ?? -1))
            visibleFacets.Add(facet.Id, facet);
    }
    /// <summary>
    /// Same rule as AddFacetIfVisible, applied to option values.
    /// </summary>
    public static void AddFacetValueIfVisible(Dictionary<long, FacetOptionValue> visibleValues, 
        long? valueId, Dictionary<long, FacetOptionValue> valueDict)
    {
        if (valueDict.TryGetValue(valueId ?? -1 , out var value) && !visibleValues.ContainsKey(valueId ?? -1))
            visibleValues.Add(value.Id, value);
    }



    /// <summary>
    /// An item must pass four tests joined by AND. The department test passes when no department
    /// facet is checked. Otherwise the item's DeptFacetID must equal some checked facet's id, and
    /// for each checked value whose group belongs to a department facet, the item must hold that
    /// group in one of three slots with that value in the same slot. Example: value 12 in group 5.
    /// An item with DeptFacetOptionName1ID 5 and DeptFacetOptionValue1ID 12 passes; value 13 in
    /// that slot fails; no slot with group 5 fails.
    /// </summary>
    private bool FilterMatch(StockItemSR si, List<Facet> activeFacets, List<FacetOptionValue> activeValues,
        FilterOption activeBrand, Facet? activeDiscipline)
    {
        var deptMatch = false;
        if (activeFacets.Where(i => i.FacetType == FacetType.Department).Count() == 0)
        {
            deptMatch = true;
        }
        else
        {
            deptMatch = activeFacets.FirstOrDefault(i => i.Id == si.DeptFacetID) != null;
            var hasOptionForGroup = true;
            foreach (var option in activeValues)
            {
                // First throws unless both the value's group and the group's parent facet are
                // present in facetPackage.
                var optionGroup = facetPackage!.FacetOptionNames!.First(i => i.Id == option.FacetOptionNameId);
                var facet = facetPackage!.Facets!.First(i => i.Id == optionGroup.FacetParentId);
                if (facet.FacetType == FacetType.Department)
                {
                    if (si.DeptFacetOptionName0ID == optionGroup.Id)
                        hasOptionForGroup &= si.DeptFacetOptionValue0ID == option.Id;
                    else if (si.DeptFacetOptionName1ID == optionGroup.Id)
                        hasOptionForGroup &= si.DeptFacetOptionValue1ID == option.Id;
                    else if (si.DeptFacetOptionName2ID == optionGroup.Id)
                        hasOptionForGroup &= si.DeptFacetOptionValue2ID == option.Id;
                    else
                        hasOptionForGroup = false;
                }
            }
            deptMatch &= hasOptionForGroup;
        }

        // Mirrors the department test using the Cat fields, counting only values whose group
        // belongs to a category facet.
        var catMatch = false;
        if (activeFacets.Where(i => i.FacetType == FacetType.Category).Count() == 0)
        {
            catMatch = true;
        }
        else
        {
            catMatch = activeFacets.FirstOrDefault(i => i.Id == si.CatFacetID) != null;
            var hasOptionForGroup = true;
            foreach (var option in activeValues)
            {
                var optionGroup = facetPackage!.FacetOptionNames!.First(i => i.Id == option.FacetOptionNameId);
                var facet = facetPackage!.Facets!.First(i => i.Id == optionGroup.FacetParentId);
                if (facet.FacetType == FacetType.Category)
                {
                    if (si.CatFacetOptionName0ID == optionGroup.Id)
                        hasOptionForGroup &= si.CatFacetOptionValue0ID == option.Id;
                    else if (si.CatFacetOptionName1ID == optionGroup.Id)
                        hasOptionForGroup &= si.CatFacetOptionValue1ID == option.Id;
                    else if (si.CatFacetOptionName2ID == optionGroup.Id)
                        hasOptionForGroup &= si.CatFacetOptionValue2ID == option.Id;
                    else
                        hasOptionForGroup = false;
                }
            }
            catMatch &= hasOptionForGroup;
        }

        // A null brand or discipline matches every item. Otherwise the brand names must be equal
        // exactly, and the discipline id must equal the item's DisciplineFacetID.
        var brandMatch = activeBrand == null || activeBrand.Name == si.Brand;
        var disciplineMatch = activeDiscipline == null || activeDiscipline.Id == si.DisciplineFacetID;

        return deptMatch && catMatch && brandMatch && disciplineMatch;
    }
}
