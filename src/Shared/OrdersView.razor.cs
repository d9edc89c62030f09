/*
 * Lists the signed-in user's orders and filters them as the user types. On initialisation it reads
 * an account code from the user's claims and fetches that account's orders from the API; without
 * that claim the list is empty. Typing restarts a 400 ms one-shot timer, so filtering runs only
 * after a pause. The timer handler then matches search terms against each order's fields on a task
 * and re-renders. Clicking a row opens that order's page, and disposing the component disposes the
 * timer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using Website.Client.Services;
using Website.Shared.Orders;
using Website.Shared.Util;
using Timer = System.Timers.Timer;

namespace Website.Client.Shared
{
    public class OrdersView : ComponentBase, IDisposable
    {
        private string _searchText;
        /// <summary>
        /// One-shot debounce timer. AutoReset is false, so it fires once per restart, and it stays
        /// idle until SearchText first changes.
        /// </summary>
        private Timer searchTimer = new Timer
        {
            Interval = 400,
            AutoReset = false,
            Enabled = false
        };

        /// <summary>
        /// Orders is the full fetched list and stays null until loading finishes, which makes the
        /// render show the loader. FilteredOrders is either the same list or a filtered copy of it.
        /// </summary>
        private List<Order> Orders { get; set; }
        private List<Order> FilteredOrders { get; set; }

        /// <summary>
        /// Each assignment stops and restarts the timer. For example, typing five characters 100 ms
        /// apart triggers one filter run, 400 ms after the last character.
        /// </summary>
        private string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                searchTimer.Stop();
                searchTimer.Start();
            }
        } 

        [Inject]
        private Settings settings { get; set; }

        [Inject]
        private IJSRuntime js { get; set; }

        [Inject] 
        private NavigationManager nav { get; set; }
        
        [Inject]
        private HttpClient http { get; set; }
        
        [Inject]
        private AuthenticationStateProvider asp { get; set; }

        protected override async Task OnInitializedAsync()
        {
            var user = (await asp.GetAuthenticationStateAsync()).User;
            // The account code comes from the claim of type sageaccount. FirstOrDefault yields
            // null when that claim is absent, which leads to the empty list below.
            var account = user.Claims.FirstOrDefault(i => i.Type == "sageaccount")?.Value;
            if (account != null)
            {
                Orders = await http.GetFromJsonAsync<List<Order>>($"api/account/get_orders/?account_code={account}");
                // Both properties point to the same list until a search narrows FilteredOrders.
                FilteredOrders = Orders;
            }
            else
            {
                Orders = FilteredOrders = new List<Order>();
            }

            // The handler is attached once, after loading. The search input only appears once
            // Orders is non-null, so filtering never sees a null list.
            searchTimer.Elapsed += (o, e) =>
            {
                searchTimer.Stop();
                FilterOrders();
            };
        }

        /// <summary>
        /// Splits the search text into terms with SearchHelper. With no terms the full list is
        /// restored at once. Otherwise an order is kept when SearchHit accepts the terms against
        /// its strings. The date uses the table's dd/MM/yyyy form, so users can search by the date
        /// as shown. Value uses its default ToString form, not the £ display form.
        /// </summary>
        private async void FilterOrders()
        {
            var terms = SearchHelper.GetTerms(SearchText);
            if (terms.Count == 0)
            {
                FilteredOrders = Orders;
                StateHasChanged();
                return;
            }
            
            // The filtering runs inside Task.Run and replaces FilteredOrders only when it
            // finishes. Orders itself is never changed, so clearing the search restores it.
            FilteredOrders = await Task.Run(() =>
            {
                var result = Orders.Where(i => SearchHelper.SearchHit(terms, new List<string>
                {
                    i.CustomerDocumentNo,
                    i.OrderNumber,
                    i.Value.ToString(),
                    i.Status,
                    i.Type,
                    i.DocumentDate.ToString("dd/MM/yyyy"),
                    i.WebOrder
                })).ToList();

                return result;
            });
            
            StateHasChanged();
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "row");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "col-12");

            // Shows a loader until the orders request has completed.
            if (Orders != null)
            {
                __builder.OpenElement(4, "input");
                __builder.AddAttribute(5, "class", "order-table-input");
                __builder.AddAttribute(6, "type", "text");
                __builder.AddAttribute(7, "placeholder", "search orders");
                __builder.AddAttribute(8, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(SearchText));
                // Every keystroke assigns through the SearchText setter, which restarts the
                // debounce timer.
                __builder.AddAttribute(9, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<string>(this, __value => SearchText = __value, SearchText));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.AddMarkupContent(10, "\r\n        ");
                __builder.OpenElement(11, "div");
                __builder.AddAttribute(12, "class", "order-table-container");
                __builder.OpenElement(13, "table");
                __builder.AddAttribute(14, "class", "orders-table highlight-table-row");
                __builder.AddMarkupContent(15, "<thead><tr><th>Order Number</th>\r\n                        <th>Order Date</th>\r\n                        <th>Customer Ref</th>\r\n                        <th>Web Order</th>\r\n                        <th style=\"text-align: right; padding-right: 1rem;\">Value</th>\r\n                        <th>Status</th>\r\n                        <th>Type</th></tr></thead>\r\n                ");
                __builder.OpenElement(16, "tbody");
                foreach (var o in FilteredOrders)
                {
                    __builder.OpenElement(17, "tr");
                    // Each row's handler captures its own loop variable o, so a click opens that
                    // row's order.
                    __builder.AddAttribute(18, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, e => OrderClicked(o)));
                    __builder.OpenElement(19, "td");
                    __builder.AddContent(20, o.OrderNumber);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(21, "\r\n                            ");
                    __builder.OpenElement(22, "td");
                    __builder.AddContent(23, o.DocumentDate.ToString("dd/MM/yyyy"));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(24, "\r\n                            ");
                    __builder.OpenElement(25, "td");
                    __builder.AddContent(26, o.CustomerDocumentNo);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(27, "\r\n                            ");
                    __builder.OpenElement(28, "td");
                    __builder.AddContent(29, o.WebOrder);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(30, "\r\n                            ");
                    __builder.OpenElement(31, "td");
                    __builder.AddAttribute(32, "style", "text-align: right; padding-right: 1rem;");
                    // Formats the value as pounds with thousands separators and two decimals; for
                    // example, 1500 shows as £1,500.00.
                    __builder.AddContent(33, $"£{o.Value:#,##0.00}");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(34, "\r\n                            ");
                    __builder.OpenElement(35, "td");
                    __builder.AddContent(36, o.Status);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(37, "\r\n                            ");
                    __builder.OpenElement(38, "td");
                    __builder.AddContent(39, o.Type);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }

                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenComponent<Website.Client.Shared.Loader>(40);
                __builder.CloseComponent();
            }

            __builder.CloseElement();
            __builder.CloseElement();
        }

        private void OrderClicked(Order o)
        {
            // The route uses OrderId, not the OrderNumber shown in the table.
            nav.NavigateTo($"/order/{o.OrderId}");
        }

        /// <summary>
        /// Disposing the timer stops pending searches from firing after the component is gone.
        /// </summary>
        public void Dispose()
        {
            searchTimer.Dispose();
        }
    }
}
