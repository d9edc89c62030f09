/*
 * Shows the user's back orders with a search box and an allocated-only checkbox, and offers the
 * list as an Excel download. The list is fetched when parameters are set and first shown
 * unfiltered. Each change to the search text or the checkbox restarts a 200 ms one-shot timer, and
 * only when it elapses does FilterItems rebuild the filtered list and re-render, so a burst of
 * typing leads to one filter pass. Download fetches the spreadsheet bytes and hands them to the
 * saveAsFile JavaScript function. The timer is disposed with the component.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Website.Client.Services;
using Website.Client.Shared;
using Website.Shared;
using Website.Shared.Util;

namespace Website.Client.Pages;

[Route("/backorders")]
[Layout(typeof(MainLayout))]
[Authorize(Roles="Admin,TradeUser")]
public class BackOrders : ComponentBase, IDisposable
{
	[Inject] private IJSRuntime js { get; set; }
	[Inject] private HttpClient http { get; set; }
	[Inject] private SessionData session { get; set; }
    /// <summary>
    /// AutoReset false makes it fire once per Start; Enabled false keeps it idle until a property
    /// setter starts it.
    /// </summary>
    private System.Timers.Timer searchTimer = new System.Timers.Timer() {
        Interval = 200,
        AutoReset = false,
        Enabled = false,
    };

    private List<BackOrder>? backOrders;
    private List<BackOrder>? filteredItems;
    private string _searchText = string.Empty;
	private bool _showAllocated = false;
    private bool loading = true;

    /// <summary>
    /// Stop followed by Start restarts the full 200 ms wait, so filtering runs 200 ms after the
    /// last change rather than after the first.
    /// </summary>
    private string SearchText {
        get {
            return _searchText;
        }
        set {
            _searchText = value;
            searchTimer.Stop();
            searchTimer.Start();
        }
    }

    /// <summary>
    /// Shares the search debounce, so ticking the box and typing soon afterwards lead to one filter
    /// pass.
    /// </summary>
    private bool ShowAllocated {
        get {
            return _showAllocated;
        }
        set {
            _showAllocated = value;
            searchTimer.Stop();
            searchTimer.Start();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page page-shadow pad2");
        builder.AddAttribute(2, "style", "background-color: white; height: calc(100% - var(--page-top));");
        builder.AddMarkupContent(3, "<h1>Back Orders</h1>");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "controls");

        builder.OpenElement(6, "input");
        builder.AddAttribute(7, "type", "search");
        builder.AddAttribute(8, "placeholder", "Search");
        builder.AddAttribute(9, "value", BindConverter.FormatValue(SearchText));
        // oninput fires on every keystroke, and each one goes through the debouncing setter
        // instead of filtering directly.
        builder.AddAttribute(10, "oninput", EventCallback.Factory.CreateBinder(this, (string? value) => SearchText = value!, SearchText));
        // Tells the renderer that this event updates the value attribute, so the rendered value
        // stays in step with what the user typed.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        builder.OpenElement(11, "label");
        builder.OpenElement(12, "input");
        builder.AddAttribute(13, "type", "checkbox");
        builder.AddAttribute(14, "id", "allocated");
        builder.AddAttribute(15, "checked", BindConverter.FormatValue(ShowAllocated));
        builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => ShowAllocated = value, ShowAllocated));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(17, "\r\n            Show Allocated Items\r\n        ");
        builder.CloseElement();

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "download");
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Download));
        builder.OpenComponent<Icon>(21);
        builder.AddAttribute(22, "Name", Icons.Download);
        builder.AddAttribute(23, "Fill", "var(--dark-grey)");
        builder.AddAttribute(24, "Label", "Download");
        builder.CloseComponent();
        builder.AddMarkupContent(25, "<strong>Download Excel File</strong>");
        builder.CloseElement();

        builder.AddMarkupContent(26, "<div class=\"instructions\">\r\n            Please note: if you can see items that&lsquo;re allocated, that means we have the item in stock and they&lsquo;re allocated to your order.&nbsp;\r\n            These items will be sent to you automatically but if you need them quickly, give us a call at the office on 01632 960000 or drop us an email:&nbsp;\r\n            <a href=\"mailto:sales@shop.example\">sales@shop.example.</a></div>");
        builder.CloseElement();

        // backOrders is null until the fetch completes, so the loader shows until then;
        // filteredItems is assigned in the same step, which this branch relies on.
        if (backOrders != null)
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "container");
            if (filteredItems!.Count() > 0)
            {
                foreach (BackOrder b in filteredItems)
                {
                    builder.OpenComponent<BackOrderItem>(29);
                    builder.AddAttribute(30, "BackOrder", b);
                    builder.CloseComponent();
                }
            }
            else
            {
                builder.AddMarkupContent(31, "<div>\r\n                    No results found.\r\n                </div>");
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<Loader>(32);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", loading ? "loading" : "loaded");
        builder.CloseElement();

        builder.OpenComponent<PageTitle>(35);
        builder.AddAttribute(36, "ChildContent", (RenderFragment)(title => {
            title.AddContent(37, "Cyralor B2B - Back Orders View");
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Subscribed once at initialization, so later parameter sets do not add the handler again.
        searchTimer.Elapsed += (object? o, System.Timers.ElapsedEventArgs e) => {
            searchTimer.Stop();
            FilterItems();
        };
    }

    protected override async Task OnParametersSetAsync()
    {
        backOrders = await http.GetFromJsonAsync<List<BackOrder>>("api/backorder/get_backorders");
        // Both fields refer to the same list until a filter pass assigns a new one.
        filteredItems = backOrders;
        loading = false;
        StateHasChanged();
    }

    private async void FilterItems()
    {
        // With no terms and the checkbox off, the full list is restored without scanning it.
        List<string> terms = SearchHelper.GetTerms(_searchText);
        if (terms.Count() == 0 && !ShowAllocated)
        {
            filteredItems = backOrders;
        }
        else
        {
            // The scan runs through Task.Run and produces a new list, leaving backOrders
            // unchanged.
            filteredItems = await Task.Run(() =>
            {
                return backOrders?.Where(i =>
                {
                    var termMatch = SearchHelper.SearchHit(terms, new List<string?> { i.OrderNumber, i.CustomerRef, i.ItemCode, i.ItemName, i.Brand });
                    // With no terms and the box ticked, the second clause passes every item, so
                    // Allocated alone decides: an item with Allocated 2 stays and one with 0 is
                    // dropped. With terms, an item needs a term hit in one of the five fields and,
                    // if the box is ticked, Allocated above 0.
                    var isAllocated = ShowAllocated ? i.Allocated > 0 : true;
                    return (termMatch || (terms.Count() == 0 && ShowAllocated))
                        && isAllocated;
                }).ToList();
            });
        }
        StateHasChanged();
    }

	private async void Download()
	{
		try
		{
			var res = await http.GetAsync("api/backorder/download");
			res.EnsureSuccessStatusCode();
			var bytes = await res.Content.ReadAsByteArrayAsync();
			// The file name carries the local date in day-month-year form.
			var fileName = $"backorders - {DateTime.Now.ToString("dd-MM-yyyy")}.xlsx";
			// The bytes reach JavaScript as a base64 string, together with the file name.
			await js.InvokeVoidAsync(
				"saveAsFile",
				fileName,
				Convert.ToBase64String(bytes)
			);
		}
		catch (HttpRequestException)
		{
			// EnsureSuccessStatusCode raises HttpRequestException for a non-success status, so
			// both failed requests and error responses end in this dialog.
			session.ShowModalDialog("Error", "Could not download the back orders file", DialogButtons.Ok);
		}
	}

	public void Dispose()
	{
		// Disposing the timer stops any further Elapsed callbacks into this component after it is
		// removed.
		searchTimer.Dispose();
	}
}
