/*
 * Shows one web order, chosen by the id in the route: a header, a summary table, the delivery
 * address and a table of order lines, with an option to download the lines as CSV.
 * OnInitializedAsync fetches the order and, only if one came back, its lines from the account API.
 * Until then Order is null and the render shows a Loader instead. A separate marker div switches
 * its class from loading to loaded once fetching ends. SaveCsv builds CSV text from OrderLines and
 * passes it to a JavaScript function that saves it locally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Website.Client.Shared;

namespace Website.Client.Pages
{
    [Layout(typeof(MainLayout))]
    [Route("/web-order/{WebOrderId}")]
    public class WebOrderViewFull : ComponentBase
    {
        [Inject]
        private Website.Client.Services.Settings settings { get; set; }

        [Inject]
        private IJSRuntime js { get; set; }

        [Inject]
        private HttpClient http { get; set; }

        /// <summary>
        /// Bound from the {WebOrderId} route segment and inserted as-is into both API query
        /// strings.
        /// </summary>
        [Parameter]
        public string WebOrderId { get; set; }

        /// <summary>
        /// Null until the order request returns, and it stays null if the API returns null; the
        /// whole render branches on it.
        /// </summary>
        private Website.Shared.WebOrder Order { get; set; }

        /// <summary>
        /// Assigned only when Order is non-null, so code reading it must stay inside the Order !=
        /// null branch, as the lines table and the Save CSV button do.
        /// </summary>
        private List<Website.Shared.WebOrderLine> OrderLines { get; set; }

        bool useSmallTable { get; set; }

        /// <summary>
        /// Starts true and is cleared at the end of OnInitializedAsync, whether or not an order was
        /// found.
        /// </summary>
        private bool loading = true;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page page-shadow pad2");
            builder.AddAttribute(2, "style", "background-color: white; min-height: calc(100% - var(--page-top));");

            // The Loader branch is used both while the fetch runs and afterwards if no order came
            // back.
            if (Order != null)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "heading-group");
                builder.OpenElement(5, "h1");
                builder.AddContent(6, "Web Order: ");
                builder.AddContent(7, Order.Id);
                builder.CloseElement();
                builder.OpenElement(8, "button");
                // This button exists only in this branch, which is what lets SaveCsv rely on Order
                // and OrderLines being set.
                builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveCsv));
                builder.AddContent(10, "Save CSV");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "details");

                builder.OpenElement(13, "table");
                builder.AddAttribute(14, "class", "order-full-info");
                builder.AddAttribute(15, "style", "height: 100%");
                builder.OpenElement(16, "tbody");

                builder.OpenElement(17, "tr");
                builder.AddMarkupContent(18, "<th>Order Date:</th>");
                builder.OpenElement(19, "td");
                // Fixed day/month/year order with zero padding, independent of the culture's
                // default date pattern.
                builder.AddContent(20, Order.Date.ToString("dd/MM/yyyy"));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(21, "tr");
                builder.AddMarkupContent(22, "<th>PO Num/Ref:</th>");
                builder.OpenElement(23, "td");
                builder.AddContent(24, Order.CustomerOrderNumber);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(25, "tr");
                builder.AddMarkupContent(26, "<th>Net:</th>");
                builder.OpenElement(27, "td");
                // The custom format always gives two decimals and a thousands separator from the
                // current culture, e.g. 1234.5 renders as £1,234.50 under an English culture; the
                // pound sign is a literal prefix.
                builder.AddContent(28, "£" + Order.TotalNetValue.ToString("#,##0.00"));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(29, "tr");
                builder.AddMarkupContent(30, "<th>Tax:</th>");
                builder.OpenElement(31, "td");
                builder.AddContent(32, "£" + Order.TotalTaxValue.ToString("#,##0.00"));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(33, "tr");
                builder.AddMarkupContent(34, "<th>Gross:</th>");
                builder.OpenElement(35, "td");
                builder.AddContent(36, "£" + Order.TotalGrossValue.ToString("#,##0.00"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "order-address-block");
                builder.AddMarkupContent(39, "<h4>Delivery Address</h4>");
                builder.OpenElement(40, "p");
                builder.AddContent(41, Order.DeliveryName);
                // Parts are separated by fixed <br> markup, so an empty address line still leaves
                // a blank line.
                builder.AddMarkupContent(42, "<br>");
                builder.AddContent(43, Order.DeliveryAddr1);
                builder.AddMarkupContent(44, "<br>");
                builder.AddContent(45, Order.DeliveryAddr2);
                builder.AddMarkupContent(46, "<br>");
                builder.AddContent(47, Order.DeliveryAddr3);
                builder.AddMarkupContent(48, "<br>");
                builder.AddContent(49, Order.DeliveryAddr4);
                builder.AddMarkupContent(50, "<br>");
                builder.AddContent(51, Order.DeliveryPostCode);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(52, "table");
                builder.AddAttribute(53, "class", "orders-table");
                builder.AddAttribute(54, "style", "margin-top: 2rem;");
                builder.AddMarkupContent(55, "<thead><tr><th>Code</th>"
                    + "<th>Name</th>"
                    + "<th style=\"text-align: right;\">Qty</th>"
                    + "<th style=\"text-align: right;\">Price</th>"
                    + "<th style=\"text-align: right;\">VAT</th>"
                    + "<th style=\"text-align: right; padding-right: 1rem;\">Total</th></tr></thead>");
                builder.OpenElement(56, "tbody");

                // Every row reuses sequence numbers 57 to 73; with no key set, Blazor matches rows
                // by position when diffing.
                foreach (var l in OrderLines)
                {
                    builder.OpenElement(57, "tr");

                    builder.OpenElement(58, "td");
                    builder.AddContent(59, l.ItemCode);
                    builder.CloseElement();

                    builder.OpenElement(60, "td");
                    builder.AddContent(61, l.ItemDescription);
                    builder.CloseElement();

                    builder.OpenElement(62, "td");
                    builder.AddAttribute(63, "style", "text-align: right;");
                    builder.AddContent(64, l.Qty);
                    builder.CloseElement();

                    builder.OpenElement(65, "td");
                    builder.AddAttribute(66, "style", "text-align: right;");
                    // The Price column shows the unit price net of discount, e.g. Price 10.00 with
                    // DiscountValue 1.50 displays £8.50; the same difference feeds the CSV
                    // UnitPrice.
                    builder.AddContent(67, "£" + (l.Price - l.DiscountValue).ToString("#,##0.00"));
                    builder.CloseElement();

                    builder.OpenElement(68, "td");
                    builder.AddAttribute(69, "style", "text-align: right;");
                    builder.AddContent(70, "£" + l.TaxValue.ToString("#,##0.00"));
                    builder.CloseElement();

                    builder.OpenElement(71, "td");
                    builder.AddAttribute(72, "style", "text-align: right; padding-right: 1rem;");
                    builder.AddContent(73, "£" + l.TotalValue.ToString("#,##0.00"));
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "style", "padding-top: 250px;");
                builder.OpenComponent<Loader>(76);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenElement(77, "div");
            // An empty marker whose class shows whether fetching has ended, regardless of whether
            // an order was found.
            builder.AddAttribute(78, "class", loading ? "loading" : "loaded");
            builder.CloseElement();

            builder.OpenComponent<PageTitle>(79);
            builder.AddAttribute(80, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(81, "Cyralor B2B - Web Order: ");
                // Order?.Id gives null before the order loads, so until then the title is only the
                // prefix.
                title.AddContent(82, Order?.Id);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs once per component instance; a change of WebOrderId on the same route reuses the
        /// instance and does not run this again.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // GetFromJsonAsync throws on a non-success status, so an exception here leaves loading
            // true and skips the lines request.
            Order = await http.GetFromJsonAsync<Website.Shared.WebOrder>("api/account/get_web_order/?web_order_id=" + WebOrderId);

            if (Order != null)
            {
                // The lines are requested only after the order has arrived, so the two calls run
                // one after the other.
                OrderLines = await http.GetFromJsonAsync<List<Website.Shared.WebOrderLine>>("api/account/get_web_order_lines/?web_order_id=" + WebOrderId);
            }

            loading = false;
            // Requests a re-render with the loaded data straight away; the framework also
            // re-renders when this task completes.
            StateHasChanged();
        }

        /// <summary>
        /// Produces a three-column CSV of code, quantity and discounted unit price rounded to two
        /// places, skips lines whose code is null or empty, and names the file after the order id.
        /// </summary>
        async Task SaveCsv()
        {
            // save CSV of web order lines from OrderLines
            var lines = OrderLines.Select(i => new string[] { i.ItemCode, i.Qty.ToString(), Math.Round(i.Price - i.DiscountValue, 2).ToString() }).Where(i => !string.IsNullOrEmpty(i[0]));

            // The header and every row end with CRLF.
            var csv = new System.Text.StringBuilder();

            // add column headings
            csv.Append("\"Code\",\"Qty\",\"UnitPrice\"\r\n");

            // build csv
            foreach (var l in lines)
            {
                for (var c = 0; c < 3; c++)
                {
                    // Only the Code column is wrapped in quotes; quantity and price are written
                    // bare in whatever form ToString gives under the current culture.
                    if (c == 0) { csv.Append("\""); }

                    // Prices were rounded with Math.Round's default to-even midpoint rule, so an
                    // exact 2.125 becomes 2.12.
                    csv.Append(l[c]);

                    if (c == 0) { csv.Append("\""); }
                    // A comma follows the first two columns and a line break the third, e.g. code
                    // ABC with quantity 3 starts its row as "ABC",3, followed by the price and
                    // CRLF.
                    if (c != 2) { csv.Append(","); } else { csv.Append("\r\n"); }
                }
            }

            // The whole file is held as one string and passed with the file name to the
            // saveLocalFile JavaScript function.
            var textLines = csv.ToString();

            //save
            await js.InvokeVoidAsync("saveLocalFile", $"ww_web_order_{Order.Id}.csv", textLines);
        }
    }
}
