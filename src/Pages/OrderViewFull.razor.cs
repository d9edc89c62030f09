/*
 * Renders the full view of one order chosen by the route identifier. Whenever parameters are set,
 * it fetches the order header and then its lines from the account API. The hand-written render
 * tree shows a loader until a header arrives. Once loaded, it shows summary rows, delivery and
 * invoice addresses, and a line table whose columns depend on whether the order type is a sales
 * order, plus a button that builds a CSV of the lines and passes it to browser script.
 * Initialization reads the browser width and subscribes to a static resize event, and Dispose
 * removes that same handler through the stored delegate field.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Website.Client.Services;
using Website.Client.Shared;
using Website.Shared.Orders;

namespace Website.Client.Pages;

[Layout(typeof(MainLayout))]
[Route("/order/{OrderId}")]
public class OrderViewFull : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a bare attribute on every element this component emits, which is why each helper
    /// below repeats it.
    /// </summary>
    private const string Scope = "b-lyycjkp95r";
    private const string RightAlign = "text-align: right";
    /// <summary>
    /// Adds right padding on top of right alignment; used only for the gross value header and
    /// cells.
    /// </summary>
    private const string LastColumn = "text-align: right; padding-right: 1rem;";

    [Inject] Settings settings { get; set; }
    [Inject] IJSRuntime js { get; set; }
    [Inject] HttpClient http { get; set; }

    [Parameter]
    public string OrderId { get; set; }

    private Order Order { get; set; }
    private List<OrderLine> OrderLines { get; set; }

    /// <summary>
    /// Starts true and is cleared after the first fetch finishes, whether or not an order was
    /// found; it picks the loading or loaded class on the status div.
    /// </summary>
    private bool loading = true;

    /// <summary>
    /// True when every delivery address field is null or empty; the delivery block then prints a
    /// note instead of an empty address.
    /// </summary>
    private bool UseInvoiceAddress { get; set; }

    private bool smallTable { get; set; }

    /// <summary>
    /// Kept so Dispose can unsubscribe the exact delegate instance that OnInitializedAsync
    /// attached; a new lambda would not match it.
    /// </summary>
    private EventHandler<SizePos> resizeEnded;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page page-shadow pl2 pr2 pb2");
        builder.AddAttribute(2, "style", "background-color: white; min-height: calc(100% - var(--page-top))");
        builder.AddAttribute(3, Scope);

        // Order stays null both while fetching and when the API reports no order, so in the second
        // case the loader keeps showing even though the status div switches to loaded.
        if (Order != null)
        {
            // The region lets BuildOrder number its own frames from 0 without clashing with this
            // method's sequence numbers.
            builder.OpenRegion(4);
            BuildOrder(builder);
            builder.CloseRegion();
        }
        else
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "style", "padding-top: 250px");
            builder.AddAttribute(7, Scope);
            builder.OpenComponent<Loader>(8);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", loading ? "loading" : "loaded");
        builder.AddAttribute(11, Scope);
        builder.CloseElement();

        builder.OpenComponent<PageTitle>(12);
        // The title is the fixed prefix plus the order number, or the prefix alone while Order is
        // null.
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(0, "Brightsail B2B - Order: ");
            title.AddContent(1, Order?.OrderNumber ?? "");
        }));
        builder.CloseComponent();
    }

    private void BuildOrder(RenderTreeBuilder builder)
    {
        // Any type other than exactly this string is treated as a return: the heading says Return,
        // the Alloc and BO Qty columns are dropped and the dispatched column is headed Rec Qty.
        bool isSalesOrder = Order.Type == "Sales Order";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "heading-group");
        builder.AddAttribute(2, Scope);
        builder.OpenElement(3, "h1");
        builder.AddAttribute(4, Scope);
        builder.AddContent(5, (isSalesOrder ? "Order" : "Return") + " Number: " + Order.OrderNumber);
        builder.CloseElement();
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveCsv));
        builder.AddAttribute(8, Scope);
        builder.AddContent(9, "Save CSV");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "details");
        builder.AddAttribute(12, Scope);

        builder.OpenElement(13, "table");
        builder.AddAttribute(14, "class", "order-full-info");
        builder.AddAttribute(15, Scope);
        builder.OpenElement(16, "tbody");
        builder.AddAttribute(17, Scope);
        AddInfoRow(builder, 18, "Account Code:", Order.AccountCode);
        AddInfoRow(builder, 19, "Document Date:", $"{Order.DocumentDate:dd/MM/yyy}");
        AddInfoRow(builder, 20, "Customer Doc No:", Order.CustomerDocumentNo);
        // Thousands separators and two decimals, so a value of 1234.5 shows as £1,234.50.
        AddInfoRow(builder, 21, "Value:", $"£{Order.Value:#,##0.00}");
        AddInfoRow(builder, 22, "Status:", Order.Status);
        AddInfoRow(builder, 23, "Type:", Order.Type);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "order-address-block");
        builder.AddAttribute(26, Scope);
        AddCell(builder, 27, "h4", null, "Delivery Address");
        if (!UseInvoiceAddress)
        {
            builder.OpenRegion(28);
            AddAddress(builder, Order.DelName, Order.DelAddr1, Order.DelAddr2, Order.DelAddr3, Order.DelAddr4, Order.DelPostCode);
            builder.CloseRegion();
        }
        else
        {
            AddCell(builder, 29, "p", null, "Same as invoice address.");
        }
        builder.CloseElement();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "order-address-block");
        builder.AddAttribute(32, Scope);
        AddCell(builder, 33, "h4", null, "Invoice Address");
        builder.OpenRegion(34);
        AddAddress(builder, Order.InvName, Order.InvAddr1, Order.InvAddr2, Order.InvAddr3, Order.InvAddr4, Order.InvPostCode);
        builder.CloseRegion();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(35, "table");
        builder.AddAttribute(36, "class", "orders-table");
        builder.AddAttribute(37, "style", "margin-top: 2rem; border: 1px solid var(--grey)");
        builder.AddAttribute(38, Scope);

        builder.OpenElement(39, "thead");
        builder.AddAttribute(40, Scope);
        builder.OpenElement(41, "tr");
        builder.AddAttribute(42, Scope);
        AddCell(builder, 43, "th", null, "Code");
        AddCell(builder, 44, "th", null, "Name");
        AddCell(builder, 45, "th", RightAlign, "Qty");
        // The body rows repeat these same isSalesOrder checks, so every row has as many cells as
        // the header.
        if (isSalesOrder)
        {
            AddCell(builder, 46, "th", RightAlign, "Alloc");
        }
        AddCell(builder, 47, "th", RightAlign, isSalesOrder ? "Disp Qty" : "Rec Qty");
        if (isSalesOrder)
        {
            AddCell(builder, 48, "th", RightAlign, "BO Qty");
        }
        AddCell(builder, 49, "th", RightAlign, "Unit Price");
        AddCell(builder, 50, "th", RightAlign, "Discount");
        AddCell(builder, 51, "th", RightAlign, "VAT Rate");
        AddCell(builder, 52, "th", LastColumn, "Gross Value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(53, "tbody");
        builder.AddAttribute(54, Scope);
        // Sequence numbers repeat on every iteration because they identify source positions, not
        // rows.
        foreach (OrderLine c in OrderLines)
        {
            builder.OpenElement(55, "tr");
            builder.AddAttribute(56, Scope);
            AddCell(builder, 57, "td", null, c.ItemCode);
            AddCell(builder, 58, "td", null, c.ItemName);
            AddCell(builder, 59, "td", RightAlign, c.Qty);
            if (isSalesOrder)
            {
                AddCell(builder, 60, "td", RightAlign, c.AllocatedQty);
            }
            AddCell(builder, 61, "td", RightAlign, c.DispatchedQty);
            if (isSalesOrder)
            {
                AddCell(builder, 62, "td", RightAlign, c.BackOrderQty);
            }
            AddCell(builder, 63, "td", RightAlign, $"£{c.UnitPrice:#,##0.00}");
            // The percent format multiplies by 100, so a stored 0.125 shows as 12.50%.
            AddCell(builder, 64, "td", RightAlign, $"{c.DiscountPercent:0.00%}");
            AddCell(builder, 65, "td", RightAlign, $"{c.VatRate:0.00%}");
            AddCell(builder, 66, "td", LastColumn, $"£{c.GrossValue:#,##0.00}");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Wraps the row in a region at the caller's sequence number so the fixed inner numbers 0 to 3
    /// can be reused for every info row.
    /// </summary>
    private static void AddInfoRow(RenderTreeBuilder builder, int sequence, string label, string value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, Scope);
        AddCell(builder, 2, "th", null, label);
        AddCell(builder, 3, "td", null, value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Emits one element with arbitrary content inside its own region; the style attribute is
    /// written only when style is non-null, so unaligned cells carry none.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, string tag, string style, object content)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, tag);
        if (style != null)
        {
            builder.AddAttribute(1, "style", style);
        }
        builder.AddAttribute(2, Scope);
        builder.AddContent(3, content);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Writes all given lines into one paragraph with a break before each line after the first;
    /// null or empty entries still get their break, giving lines.Length - 1 breaks. Callers wrap it
    /// in a region.
    /// </summary>
    private static void AddAddress(RenderTreeBuilder builder, params string[] lines)
    {
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, Scope);
        for (int i = 0; i < lines.Length; i++)
        {
            if (i > 0)
            {
                builder.OpenElement(2, "br");
                builder.AddAttribute(3, Scope);
                builder.CloseElement();
            }
            builder.AddContent(4, lines[i]);
        }
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The width is compared with the configured threshold, e.g. width 600 against threshold
        // 800 sets smallTable to true.
        SizePos dimensions = await js.InvokeAsync<SizePos>("getBrowserDims");
        smallTable = dimensions.Width < settings.SmallTableThreshold;

        // The assignment inside the subscription stores the lambda in resizeEnded and attaches it
        // in one step; the handler calls StateHasChanged itself because the event is raised
        // outside the component's own event handling.
        ScrollListener.ResizeEnded += resizeEnded = (object o, SizePos e) =>
        {
            smallTable = e.Width < settings.SmallTableThreshold;
            StateHasChanged();
        };
    }

    protected override async Task OnParametersSetAsync()
    {
        // Runs on every parameter change, so moving to another order refetches. An OrderId of -1
        // or lower in the reply means no order: lines are not requested and Order keeps whatever
        // it held before, null on first load.
        var result = await http.GetFromJsonAsync<Order>($"api/account/get_order/?order_id={OrderId}");

        if (result.OrderId > -1)
        {
            Order = result;
            // Lines are requested only after the header confirms an order, and by the same route
            // identifier.
            OrderLines = await http.GetFromJsonAsync<List<OrderLine>>($"api/account/get_order_lines/?order_id={OrderId}");

            List<string> addressLines = new List<string>()
            {
                Order.DelName,
                Order.DelAddr1,
                Order.DelAddr2,
                Order.DelAddr3,
                Order.DelAddr4,
                Order.DelPostCode,
            };

            UseInvoiceAddress = addressLines.All(i => string.IsNullOrEmpty(i));

        }

        loading = false;

        // An explicit re-render so the cleared loading flag and any fetched order show up.
        StateHasChanged();
    }

    private async Task SaveCsv()
    {
        // Each row holds three fields in a fixed order: item code, quantity, and unit price
        // rounded to two places.
        var data = OrderLines.Select(i => new string[]
        {
            i.ItemCode,
            i.Qty.ToString(),
            Math.Round(i.UnitPrice, 2).ToString(),
        });

        StringBuilder sb = new StringBuilder();

        sb.Append("\"Code\",\"Qty\",\"UnitPrice\"\r\n");
        foreach (var row in data)
        {
            // Only the code field is quoted; fields are comma separated and the third ends the row
            // with CRLF, so code ABC with quantity 3 starts its line as "ABC",3, followed by the
            // price.
            for (int i = 0; i < 3; i++)
            {

                if (i == 0) sb.Append("\"");
                sb.Append(row[i]);
                if (i == 0) sb.Append("\"");
                sb.Append(i == 2 ? "\r\n" : ",");
            }
        }

        string csv = sb.ToString();

        // The file name embeds the order number; the browser function receives the name and the
        // CSV text.
        await js.InvokeVoidAsync("saveLocalFile", $"ww_order_{Order.OrderNumber}.csv", csv);

    }

    public void Dispose()
    {
        // Detaches the handler added in OnInitializedAsync so the static event no longer
        // references this component after disposal.
        ScrollListener.ResizeEnded -= resizeEnded;
    }
}
