/*
 * Shows the page reached after paying existing account transactions, keyed by the transaction code
 * in the URL. OnParametersSetAsync calls GetPaymentDetails, which asks the account API for the
 * payment, its allocations and the transactions they cover, then sets status to OK or Failed.
 * Until then status keeps its default Loading and a spinner is drawn. In the OK state,
 * BuildRenderTree lists one table row per transaction that has a matching allocation, followed by
 * the payment's overall paid and discount totals. Every state offers a Home button.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http.Json;
using Website.Client.Shared;
using Website.Shared;

namespace Website.Client.Pages
{
    [Layout(typeof(MainLayout)), Route("/transaction-payment-success/{VendorTxCode}")]
    public class TransactionPaymentSuccess : ComponentBase
    {
        [Parameter] public string VendorTxCode { get; set; }
        [Inject] private HttpClient http { get; set; }
        [Inject] private NavigationManager nav { get; set; }

        /// <summary>
        /// Unset means Loading, the enum's first member. The first render happens before the API
        /// call returns, so it shows the spinner.
        /// </summary>
        public Status status { get; set; }

        private Payment Payment { get; set; }
        /// <summary>
        /// Linked to CustomerTransactions by SLPostedCustomerTranID. Only transactions with a
        /// matching allocation get a table row.
        /// </summary>
        private List<PaymentAllocation> PaymentAllocations { get; set; }
        private List<CustomerTransaction> CustomerTransactions { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each call uses four frames, seq through seq + 3. HomeButton(8) uses 8–11, so the
            // Failed branch starts at 12. HomeButton(23) uses 23–26, so the next literal in the OK
            // branch is 27.
            void HomeButton(int seq)
            {
                builder.OpenElement(seq, "button");
                builder.AddAttribute(seq + 1, "style", "margin-top: 1.5rem;");
                builder.AddAttribute(seq + 2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => GoHome()));
                builder.AddContent(seq + 3, "Home");
                builder.CloseElement();
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page page-shadow pad2");
            builder.AddAttribute(2, "style", "height: calc(100% - var(--page-top)); background-color: white;");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", "text-align: center; margin-top: 3rem;");

            // The branches use disjoint sequence ranges: 5–11, 12–20 and 21–55. Moving from
            // Loading to OK is therefore diffed as a replacement, not as an edit of the spinner
            // frames.
            if (status == Status.Loading)
            {
                builder.OpenComponent<Loader>(5);
                builder.CloseComponent();
                builder.AddMarkupContent(6, "\r\n            ");
                builder.AddMarkupContent(7, "<p style=\"margin-top: 1.5rem;\">Loading...</p>\r\n            ");
                HomeButton(8);
            }
            else if (status == Status.Failed)
            {
                builder.AddMarkupContent(12, "<p>Transaction was successfull but we cannot load your payment details. Please contact us with your transaction code to let us know.</p>\r\n            ");
                builder.OpenElement(13, "p");
                builder.AddContent(14, "Transaction Code: ");
                builder.AddContent(15, VendorTxCode);
                builder.CloseElement();
                builder.AddMarkupContent(16, "\r\n            ");
                HomeButton(17);
            }
            else if (status == Status.OK)
            {
                builder.AddMarkupContent(21, "<p>Thank you for your payment of the following invoices.</p>\r\n            ");
                builder.AddMarkupContent(22, "<p>Email confirmation has been sent to your email address.</p>\r\n            ");
                HomeButton(23);
                builder.AddMarkupContent(27, "\r\n            ");
                builder.OpenElement(28, "table");
                builder.AddAttribute(29, "class", "orders-table");
                builder.AddAttribute(30, "style", "margin-top: 3rem; width: auto; margin-left: auto; margin-right: auto;");
                builder.AddMarkupContent(31, "<thead><tr><th>Transaction Ref</th>\r\n                        <th>Date</th>\r\n                        <th>Payment Amount</th>\r\n                        <th style=\"padding-right: 0.5rem;\">Settlement Discount</th></tr></thead>\r\n                ");
                builder.OpenElement(32, "tbody");

                // Rows follow the order of CustomerTransactions. An empty list, or no matches,
                // leaves the tbody empty while the headers and totals still show.
                foreach (var ct in CustomerTransactions)
                {
                    // Takes the first allocation with the same ID, so any further allocations
                    // sharing that ID are not shown. For example, transactions A and B with an
                    // allocation only for B produce a single row, for B.
                    var allocation = PaymentAllocations.FirstOrDefault(i => i.SLPostedCustomerTranID == ct.SLPostedCustomerTranID);
                    if (allocation != null)
                    {
                        // The same sequence numbers 33–45 repeat for every row. No key is set, so
                        // the renderer matches rows by their position.
                        builder.OpenElement(33, "tr");
                        builder.OpenElement(34, "td");
                        builder.AddContent(35, ct.TransactionReference);
                        builder.CloseElement();
                        builder.AddMarkupContent(36, "\r\n                                ");
                        builder.OpenElement(37, "td");
                        // Two-digit day and month, then a four-digit year. The slash is replaced
                        // by the current culture's date separator.
                        builder.AddContent(38, $"{ct.TransactionDate:dd/MM/yyyy}");
                        builder.CloseElement();
                        builder.AddMarkupContent(39, "\r\n                                ");
                        builder.OpenElement(40, "td");
                        // Uses the same pound format as the totals, so 99.9 renders as £99.90.
                        builder.AddContent(41, $"{allocation.AllocatedValue:£#,##0.00}");
                        builder.CloseElement();
                        builder.AddMarkupContent(42, "\r\n                                ");
                        builder.OpenElement(43, "td");
                        builder.AddAttribute(44, "style", "padding-right: 0.5rem;");
                        builder.AddContent(45, $"{allocation.AllocatedDiscount:£#,##0.00}");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }

                // Closes the tbody and then the table, both of which are opened only inside the OK
                // branch.
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(46, "\r\n            ");
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "style", "margin-top: 3rem; font-size: 18px; font-weight: 500;");
                builder.OpenElement(49, "div");
                builder.AddContent(50, "Total Payment: ");
                // The totals come from the Payment record and are not recomputed from the rows
                // shown above.
                builder.AddContent(51, $"{Payment.PaymentValue:£#,##0.00}");
                builder.CloseElement();
                builder.AddMarkupContent(52, "\r\n                ");
                builder.OpenElement(53, "div");
                builder.AddContent(54, "Total Discount: ");
                builder.AddContent(55, $"{Payment.DiscountValue:£#,##0.00}");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(56, "\r\n\r\n");
            builder.OpenComponent<PageTitle>(57);
            builder.AddAttribute(58, "ChildContent", (RenderFragment)(title => title.AddContent(59, "Cyralor B2B - Transaction Payment Success")));
            builder.CloseComponent();
        }

        /// <summary>
        /// Blazor renders again when this task completes. That render shows the new status without
        /// an explicit StateHasChanged.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await GetPaymentDetails();
        }

        private async Task GetPaymentDetails()
        {
            // No code means no request, so status stays Loading and the spinner remains.
            if (string.IsNullOrEmpty(VendorTxCode)) return;

            // A null result is the only failure this method handles. Any non-null response counts
            // as success, and its three parts are assigned to the component.
            var response = await http.GetJsonOrNull<PaymentDetails>("api/account/get_payments?vendor_tx_code=" + VendorTxCode);

            if (response != null)
            {
                Payment = response.Payment;
                PaymentAllocations = response.PaymentAllocations;
                CustomerTransactions = response.CustomerTransactions;
                status = Status.OK;
            }
            else
            {
                status = Status.Failed;
            }
        }

        /// <summary>
        /// Client-side navigation to the root that pushes a history entry.
        /// </summary>
        private void GoHome()
            => nav.NavigateTo("/", false, false);

        public enum Status { Loading, OK, Failed }
    }
}
