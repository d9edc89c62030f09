/*
 * Shows the page reached after an order payment, keyed by the transaction code in the URL. When
 * parameters are set, GetOrderDetails asks the basket API for the order behind that code and moves
 * status from its default Loading to Ok or Failed. BuildRenderTree then draws a spinner, an
 * apology that repeats the code, or the order number and value. The loading flag is cleared once
 * that lookup is done, which switches the empty marker div from the "loading" class to "loaded".
 * Every branch ends with a Home button that goes to the site root.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http.Json;
using Website.Client.Services;
using Website.Client.Shared;
using Website.Shared;

namespace Website.Client.Pages
{
    [Layout(typeof(MainLayout)), Route("/payment-success/{VendorTxCode}")]
    public class OrderPaymentSuccess : ComponentBase
    {
        /// <summary>
        /// Filled from the last route segment. For example, /payment-success/ABC123 sets it to
        /// "ABC123". It is appended to the API query and shown back to the user in the Failed
        /// branch.
        /// </summary>
        [Parameter] public string VendorTxCode { get; set; }
        [Inject] private SessionData session { get; set; }
        [Inject] private NavigationManager nav { get; set; }
        [Inject] private HttpClient http { get; set; }

        /// <summary>
        /// Loading is the enum's first member, so it is the default of an unset status. That is why
        /// the first render shows the spinner before any request returns.
        /// </summary>
        public Status status { get; set; }
        /// <summary>
        /// Affects only the class of the marker div. It is set false after the lookup completes,
        /// whether the lookup succeeded or failed.
        /// </summary>
        bool loading = true;

        /// <summary>
        /// Assigned from a non-null response in the same step that sets status to Ok.
        /// </summary>
        private WebOrder Order { get; set; }
        private List<WebOrderLine> OrderLines { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Emits one button using four sequence numbers, seq to seq + 3. HomeButton(10) takes
            // 10–13, so the Failed branch starts at 14. HomeButton(19) takes 19–22, so the Ok
            // branch starts at 23.
            void HomeButton(int seq)
            {
                builder.OpenElement(seq, "button");
                builder.AddAttribute(seq + 1, "style", "margin-top: 1.5rem;");
                builder.AddAttribute(seq + 2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => GoHome()));
                builder.AddContent(seq + 3, "Home");
                builder.CloseElement();
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "content");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-12");
            builder.AddAttribute(6, "style", "text-align: center; margin-top: 3rem;");

            // Exactly one branch renders, chosen by status. Each branch has its own block of
            // sequence numbers, so switching from Loading to Ok is diffed as new content rather
            // than as an edit of the spinner.
            if (status == Status.Loading)
            {
                builder.OpenComponent<Loader>(7);
                builder.CloseComponent();
                builder.AddMarkupContent(8, "\r\n                ");
                builder.AddMarkupContent(9, "<p style=\"margin-top: 1.5rem;\">Loading...</p>\r\n                ");
                HomeButton(10);
            }
            else if (status == Status.Failed)
            {
                builder.AddMarkupContent(14, "<p>Payment was successfull but we cannot find your order details. Please contact us with your transaction code to let us know.</p>\r\n                ");
                builder.OpenElement(15, "p");
                builder.AddContent(16, "Transaction Code: ");
                builder.AddContent(17, VendorTxCode);
                builder.CloseElement();
                builder.AddMarkupContent(18, "\r\n                ");
                HomeButton(19);
            }
            else if (status == Status.Ok)
            {
                builder.AddMarkupContent(23, "<p style=\"font-weight: 500\">Thanks!</p>\r\n                ");
                builder.AddMarkupContent(24, "<p>Your payment has been processed succesfully.<br>Confirmation of your order has been sent to your inbox.</p>\r\n                ");
                builder.OpenElement(25, "p");
                builder.AddMarkupContent(26, "<span style=\"font-weight: 500\">Order Number:</span> ");
                builder.AddContent(27, Order.Id);
                builder.CloseElement();
                builder.AddMarkupContent(28, "\r\n                ");
                builder.OpenElement(29, "p");
                builder.AddMarkupContent(30, "<span style=\"font-weight: 500\">Order Value:</span> ");
                // The custom format adds a pound sign, groups thousands and keeps two decimals.
                // For example, 1234.5 renders as £1,234.50 under a culture whose group separator
                // is a comma.
                builder.AddContent(31, $"{Order.TotalGrossValue:£#,##0.00}");
                builder.CloseElement();
                builder.AddMarkupContent(32, "\r\n                ");
                HomeButton(33);
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(37, "\r\n\r\n");
            builder.OpenElement(38, "div");
            // This marker div sits outside the content wrapper. Only its class changes between
            // renders.
            builder.AddAttribute(39, "class", loading ? "loading" : "loaded");
            builder.CloseElement();
            builder.AddMarkupContent(40, "\r\n");
            builder.OpenComponent<PageTitle>(41);
            builder.AddAttribute(42, "ChildContent", (RenderFragment)(title => title.AddContent(43, "Cyralor B2B - Payment Success")));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs on first load and again whenever the route parameter changes. The lookup is awaited
        /// before loading is cleared, and StateHasChanged then requests a render with the final
        /// status and marker class.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await GetOrderDetails();
            loading = false;
            StateHasChanged();
        }

        private async Task GetOrderDetails()
        {
            // With no code, no request is made and status keeps whatever value it already had.
            if (string.IsNullOrEmpty(VendorTxCode)) return;

            // The code is concatenated into the query string. A null result is the only failure
            // case this method handles.
            var response = await http.GetJsonOrNull<OrderDetails>("api/basket/get_order_details?vendor_tx_code=" + VendorTxCode);

            if (response != null)
            {
                Order = response.Order;
                OrderLines = response.OrderLines;
                status = Status.Ok;
            }
            else
            {
                status = Status.Failed;
            }
        }

        /// <summary>
        /// forceLoad false keeps navigation inside the client app. replace false pushes a history
        /// entry, so Back returns here.
        /// </summary>
        private void GoHome()
            => nav.NavigateTo("/", false, false);

        public enum Status { Loading, Ok, Failed }
    }
}
