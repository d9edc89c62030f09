/*
 * Shows a modal account-search dialog whenever the injected session raises AccountPickerShown, and
 * hands the chosen account back through the callback that came with that event. The event handler
 * loads the account list and the callback, resets the search and the selection, and makes the
 * dialog visible. Until that happens, BuildRenderTree emits nothing. Typing restarts a one-shot
 * 350 ms timer, whose Elapsed handler filters Accounts by name and number into filteredAccounts
 * and re-renders. Clicking a row only sets selected; Select passes it to the callback, and Cancel
 * just hides the dialog.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using System;
using System.Collections.Generic;
using Website.Client.Services;
using Website.Shared;
using System.Linq;
using System.Timers;
using Website.Shared.Util;
using Timer = System.Timers.Timer;

namespace Website.Client.Shared
{
    public class AccountPicker : ComponentBase
    {
        /// <summary>
        /// Holds the rows actually shown. When the dialog opens it is the same list instance as
        /// Accounts, and each search replaces it with a new list.
        /// </summary>
        private List<AccountInfo> filteredAccounts;

        private AccountInfo selected;
        private bool showDialog;
        /// <summary>
        /// Comes from the AccountPickerShown event arguments and is invoked once per click on
        /// Select.
        /// </summary>
        private Action<AccountInfo> selectedCallback;

        private Timer searchTimer;
        private string SearchText { get; set; }

        [Inject]
        SessionData session { get; set; }
        
        [Parameter]
        public List<AccountInfo> Accounts { get; set; } = new List<AccountInfo>();

        /// <summary>
        /// A random value, different for each component instance, used as the id of the search
        /// input element.
        /// </summary>
        private string id = Guid.NewGuid().ToString();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!showDialog)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "dialog");

            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "id", id);
            builder.AddAttribute(6, "type", "text");
            builder.AddAttribute(7, "placeholder", "Search accounts");
            builder.AddAttribute(8, "value", SearchText);
            // Each keystroke stops and restarts the timer, so filtering runs only after 350 ms
            // with no further input. Typing "abc" quickly triggers one search, not three.
            builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                SearchText = e.Value.ToString();
                searchTimer.Stop();
                searchTimer.Start();
            }));
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n        ");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "table-container");
            builder.OpenElement(13, "table");
            builder.AddAttribute(14, "class", "orders-table");
            builder.AddMarkupContent(15,
                "<thead><tr>" +
                "<th style=\"width: 180px\">Account Code</th>" +
                "<th>Account Name</th>" +
                "</tr></thead>");
            builder.OpenElement(16, "tbody");
            builder.OpenComponent<Microsoft.AspNetCore.Components.Web.Virtualization.Virtualize<AccountInfo>>(17);
            builder.AddAttribute(18, "Items", filteredAccounts);
            // Virtualize renders only the rows in view, using this fragment for each account. A
            // row is highlighted when it is the selected account (compared with ==), and clicking
            // it only records the selection.
            builder.AddAttribute(19, "ChildContent", (RenderFragment<AccountInfo>)(account => row =>
            {
                row.OpenElement(20, "tr");
                row.AddAttribute(21, "class", selected == account ? "bgc-light-blue" : "");
                row.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => selected = account));
                row.OpenElement(23, "td");
                row.AddContent(24, account.AccountNumber);
                row.CloseElement();
                row.OpenElement(25, "td");
                row.AddContent(26, account.AccountName);
                row.CloseElement();
                row.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(27, "\n        ");

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "button-container");
            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "class", "bgc-red");
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showDialog = false));
            builder.AddContent(33, "Cancel");
            builder.CloseElement();
            builder.AddMarkupContent(34, "\n            ");
            builder.OpenElement(35, "button");
            builder.AddAttribute(36, "class", "bgc-green");
            // Select stays disabled until a row has been clicked, so the button cannot pass null
            // to the callback.
            builder.AddAttribute(37, "disabled", selected == null);
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Select));
            builder.AddContent(39, "Select");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            searchTimer = new Timer(350)
            {
                AutoReset = false,
                Enabled = false
            };
            // Runs after the 350 ms pause. GetTerms turns SearchText into terms, and an account is
            // kept when SearchHelper.SearchHit reports a hit for those terms against its name and
            // number.
            searchTimer.Elapsed += (o, e) =>
            {
                searchTimer.Stop();
                var terms = SearchHelper.GetTerms(SearchText);
                var result = Accounts.Where(i => SearchHelper.SearchHit(terms, new List<string>
                {
                    i.AccountName,
                    i.AccountNumber
                }));
                filteredAccounts = result.ToList();

                StateHasChanged();
            };

            // The event arguments deconstruct into the account list and the callback. Selection
            // and search text are cleared so that each opening starts fresh.
            session.AccountPickerShown += async (o, e) =>
            {
                (Accounts, selectedCallback) = e;
                filteredAccounts = Accounts;
                showDialog = true;
                selected = null;
                SearchText = "";
                StateHasChanged();
            };
        }

        private void Select()
        {
            // Hands the chosen account to whoever raised the event, then closes the dialog, so the
            // next render emits nothing.
            selectedCallback(selected);
            showDialog = false;
        }
    }
}
