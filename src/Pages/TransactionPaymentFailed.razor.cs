/*
 * Maps a failure code from the URL to a fixed explanatory message about a failed or unfinished
 * payment, and shows it above a Home button. OnParametersSet picks the message each time the route
 * parameter is set. BuildRenderTree then inserts that message as raw HTML.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Website.Client.Shared;

namespace Website.Client.Pages
{
    [Layout(typeof(MainLayout)), Route("/transaction-payment-failed/{FailureCode}")]
    public class TransactionPaymentFailed : ComponentBase
    {
        [Parameter] public string FailureCode { get; set; }
        [Inject] private NavigationManager nav { get; set; }

        /// <summary>
        /// Empty until OnParametersSet runs. It stays empty for any code not in the table.
        /// </summary>
        private string message = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page page-shadow pad2");
            builder.AddAttribute(2, "style", "height: calc(100% - var(--page-top)); background-color: white;");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", "width: 100%; text-align: center; margin-top: 3rem;");
            // MarkupString renders the message's paragraph tags as HTML. The text always comes
            // from the constant strings in OnParametersSet and never from FailureCode itself.
            builder.AddContent(5, new MarkupString(message));
            builder.AddMarkupContent(6, "\r\n        ");
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "style", "margin-top: 1.5rem;");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => GoHome()));
            builder.AddContent(10, "Home");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n\r\n");
            builder.OpenComponent<PageTitle>(12);
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(title => title.AddContent(14, "Cyralor B2B - Transaction Payment Failed")));
            builder.CloseComponent();
        }

        protected override void OnParametersSet()
        {
            // Matches the code as an exact string, so "01" or " 1" fall through to the default.
            // That yields an empty message, leaving only the Home button visible. Codes 5 and 7
            // carry pending and authorised messages and are shown through this same page.
            message = FailureCode switch
            {
                "1" => "<p>Validation Failed.</p><p>Transaction has been cancelled. You have not been charged.</p>",
                "2" => "<p>Transaction cannot be found.</p><p>You have not been charged.</p>",
                "3" => "<p>Settlement discount was taken, but payment was made with a credit card.</p>" +
                        "<p>We can only accept settlement discount if payment is made with a debit card.</p>" +
                        "<p>You have not been charged.</p>",
                "4" => "<p>Payment declined by bank.</p><p>You have not been charged.</p>",
                "5" => "<p>Payment is pending.</p><p>You will be notified when we've received the funds and your order will be dispatched.</p>",
                "6" => "<p>Payment was cancelled by user or user was inactive.</p>",
                "7" => "<p>Your card has passed authorization.</p>",
                "8" => "<p>Authoriztion failed.</p>",
                "9" => "<p>An error occured at Sage Pay.</p><p>You have not been charged.</p>",
                "10" => "<p>Sage Pay responded with an unknown status code.</p>" +
                        "<p>Transaction has been cancelled. You have not been charged.</p>",
                "11" => "<p>3D Secure failed.</p><p>You have not been charged.</p>",
                _ => string.Empty
            };
        }

        /// <summary>
        /// Client-side navigation to the root that pushes a history entry.
        /// </summary>
        private void GoHome()
            => nav.NavigateTo("/", false, false);
    }
}
