/*
 * Loads the user's web orders once, shows them in a searchable table, and opens an order's page
 * when its row is clicked. Each change to SearchText restarts a one-shot 400 ms timer. When the
 * timer fires, FilterOrders matches the search terms against each order's displayed fields,
 * replaces FilteredOrders and re-renders. Nothing is rendered until the orders arrive, so the
 * search box cannot be used before the timer's Elapsed handler is attached. Dispose releases the
 * timer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Timers;
using Website.Shared;
using Website.Shared.Util;
using Timer = System.Timers.Timer;

namespace Website.Client.Shared
{
    public class WebOrdersView : ComponentBase, IDisposable
    {
        private string _searchText = string.Empty;
        
        private List<WebOrder> WebOrders;
        private List<WebOrder> FilteredOrders;
        private Timer searchTimer = new Timer(400) {AutoReset = false, Enabled = false };
        /// <summary>
        /// The setter restarts the timer on every assignment, including each keystroke from the
        /// oninput binder, so filtering waits for a 400 ms pause.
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
        NavigationManager nav { get; set; }
        [Inject]
        HttpClient http { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (WebOrders == null)
            {
                return;
            }

            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "class", "order-table-input");
            builder.AddAttribute(2, "type", "text");
            builder.AddAttribute(3, "placeholder", "search web orders");
            builder.AddAttribute(4, "value", BindConverter.FormatValue(SearchText));
            // Binding to oninput rather than onchange makes each keystroke assign SearchText,
            // instead of waiting for the box to lose focus.
            builder.AddAttribute(5, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => SearchText = value, SearchText));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(6, "\n    ");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "order-table-container");
            builder.OpenElement(9, "table");
            builder.AddAttribute(10, "class", "orders-table highlight-table-row");
            builder.AddMarkupContent(11,
                "<thead><tr>" +
                "<th>Order Number</th>" +
                "<th>Order Date</th>" +
                "<th>PO Number/Ref</th>" +
                "<th style=\"text-align: right; padding-right: 0.5rem;\">Total</th>" +
                "<th>Status</th>" +
                "</tr></thead>");
            builder.OpenElement(12, "tbody");
            foreach (var order in FilteredOrders)
            {
                builder.OpenElement(13, "tr");
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OrderClicked(order)));

                builder.OpenElement(15, "td");
                builder.AddContent(16, order.Id);
                builder.CloseElement();

                builder.OpenElement(17, "td");
                builder.AddContent(18, $"{order.Date:dd/MM/yyyy}");
                builder.CloseElement();

                builder.OpenElement(19, "td");
                builder.AddContent(20, order.CustomerOrderNumber);
                builder.CloseElement();

                builder.OpenElement(21, "td");
                builder.AddAttribute(22, "style", "text-align: right; padding-right: 0.5rem;");
                // Shows the total with a pound sign, grouping and two decimals, so 1234.5 appears
                // as £1,234.50 under comma grouping.
                builder.AddContent(23, $"£{order.TotalGrossValue:#,##0.00}");
                builder.CloseElement();

                builder.OpenElement(24, "td");
                builder.AddContent(25, GetStatus(order));
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            WebOrders = await http.GetFromJsonAsync<List<WebOrder>>("api/account/get_web_orders");
            // Both fields point at the same list until the first non-empty search replaces
            // FilteredOrders.
            FilteredOrders = WebOrders;

            searchTimer.Elapsed += (o, e) =>
            {
                searchTimer.Stop();
                FilterOrders();
            };
        }


        /// <summary>
        /// The first matching state wins, so an order that is both imported and failed shows "Sent
        /// to warehouse". "Payment not authorized" applies only when VendorTxCode is non-empty.
        /// </summary>
        private string GetStatus(WebOrder order)
        {
            string r = "";
            if (order.IsCompleted)
            {
                r = "Completed";
            }
            else if (order.IsImported)
            {
                r = "Sent to warehouse";
            }
            else if (!order.IsAuthorized && !string.IsNullOrEmpty(order.VendorTxCode))
            {
                r = "Payment not authorized";
            }
            else if (order.Failed)
            {
                r = "Failed";
            }
            else
            {
                r = "Received";
            }
            return r;
        }

        private async void FilterOrders()
        {
            var terms = SearchHelper.GetTerms(SearchText);
            // When there are no terms, as with an empty box, the full list is restored without
            // filtering.
            if (terms.Count == 0)
            {
                FilteredOrders = WebOrders;
            }
            else
            {
                // Filtering runs on Task.Run. Each order is tested against its id, its day-first
                // date, its PO number, the default ToString of its total (not the £ text shown in
                // the table) and the status text from GetStatus.
                FilteredOrders = await Task.Run(() =>
                    WebOrders.Where(i => SearchHelper.SearchHit(terms, new List<string>
                {
                    i.Id.ToString(),
                    i.Date.ToString("dd/MM/yyyy"),
                    i.CustomerOrderNumber,
                    i.TotalGrossValue.ToString(),
                    GetStatus(i),
                })).ToList()
                );
            }
            // Re-renders after either branch so the table reflects the new FilteredOrders.
            StateHasChanged();
        }


        private void OrderClicked(WebOrder o)
        {
            // Opens the order's own page, routed by its Id.
            nav.NavigateTo($"/web-order/{o.Id}");
        }

        public void Dispose()
        {
            // Releases the timer that was created with the component.
            searchTimer.Dispose();
        }
    }
}
