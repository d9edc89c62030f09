/*
 * Renders a small table of an account's balance, credit limit, status and oldest invoice date, or
 * nothing while AccountInfo is null. UpdateAccountStatus derives the status colour class and
 * message from the account. It reruns whenever parameters are set, so the status follows a newly
 * supplied AccountInfo.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Website.Shared;

namespace Website.Client.Shared
{
    public class AccountStatus : ComponentBase
    {
        [Parameter]
        public AccountInfo AccountInfo { get; set; }

        /// <summary>
        /// Both start empty. They keep their last values if AccountInfo later becomes null, because
        /// UpdateAccountStatus writes them only for a non-null account.
        /// </summary>
        private string accountStatusColour = "";
        private string accountStatusMessage = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (AccountInfo == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "status");
            builder.OpenElement(2, "table");

            builder.OpenElement(3, "tr");
            builder.AddMarkupContent(4, "<th>Balance:</th>\n                ");
            builder.OpenElement(5, "td");
            // The balance turns red whenever it exceeds the credit limit, even when the on-hold
            // message is shown instead of the over-limit one.
            builder.AddAttribute(6, "class", AccountInfo.Balance > AccountInfo.CreditLimit ? "text-colour-red" : "");
            // Uses a currency picture with grouping and two decimals: 1234.5 shows as £1,234.50
            // under a culture that groups digits with commas.
            builder.AddContent(7, $"{AccountInfo.Balance:£#,##0.00}");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(8, "tr");
            builder.AddMarkupContent(9, "<th>Credit Limit:</th>\n                ");
            builder.OpenElement(10, "td");
            builder.AddContent(11, $"{AccountInfo.CreditLimit:£#,##0.00}");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(12, "tr");
            builder.AddMarkupContent(13, "<th>Status:</th>\n                ");
            builder.OpenElement(14, "td");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "status-circle " + accountStatusColour);
            // The first non-breaking space gives the otherwise empty circle span some content; the
            // second one separates the circle from the message.
            builder.AddContent(17, "\u00A0");
            builder.CloseElement();
            builder.AddContent(18, "\u00A0");
            builder.AddContent(19, accountStatusMessage);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(20, "tr");
            builder.AddMarkupContent(21, "<th>Oldest Invoice:</th>\n                ");
            builder.OpenElement(22, "td");
            // Shows the date day first, then month, then four-digit year, each part zero-padded.
            builder.AddContent(23, $"{AccountInfo.OldestInvoice:dd/MM/yyyy}");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            UpdateAccountStatus();
        }

        protected override void OnParametersSet()
        {
            UpdateAccountStatus();
        }

        /// <summary>
        /// Checks in priority order, so being on hold beats being over the limit. An on-hold
        /// account with balance 1200 and limit 1000 shows red, not blue. A balance exactly equal to
        /// the limit counts as within it and shows green.
        /// </summary>
        private void UpdateAccountStatus()
        {
            if (AccountInfo != null)
            {
                if (AccountInfo.IsOnHold)
                {
                    accountStatusColour = "bgc-red";
                    accountStatusMessage = "Account is on stop. Orders will be accepted but they will not be dispatched until overdue balance is cleared.";
                }
                else if (AccountInfo.Balance > AccountInfo.CreditLimit)
                {
                    accountStatusColour = "bgc-blue";
                    accountStatusMessage = "Account is over it's credit limit. Orders will still be accepted and dispatched. Please reduce your balance as soon as you can.";
                }
                else
                {
                    accountStatusColour = "bgc-green";
                    accountStatusMessage = "Your account is ready to go.";
                }
            }
        }
    }
}
