/*
 * Shows a MudBlazor dialog that asks for a filter name and appends a new AdminFilter to the list
 * the caller passed in. The render tree is built by hand: the text field binds two ways to value,
 * and the Create button is disabled through _processing. Create rejects an empty name with a
 * snackbar. Otherwise it adds the filter, awaits UpdateConfig and then UpdateState on the
 * Configuration page's static _instance, and only then closes with an Ok result. Cancel closes the
 * dialog with a cancelled result instead.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Net.Http;
using System.Net.Http.Json;
using Website.Client.Pages.Pages.Configuration;
using Website.Shared.Configuration;

namespace Website.Client.Pages.Pages.Components
{
    [Authorize]
    public class NewFilterDialog : ComponentBase
    {
        /// <summary>
        /// Holds the name typed so far. The field's ValueChanged writes it and Create reads it.
        /// </summary>
        private string value;

        private bool _processing = false;

        [Parameter]
        public List<AdminFilter> Filters { get; set; }

        [CascadingParameter]
        MudDialogInstance MudDialog { get; set; }

        /// <summary>
        /// The sequence numbers are fixed literals, one per source position, so Blazor's diff can
        /// match frames between renders. Reusing or reordering them would confuse that matching.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "Class", "mx-lg-auto");
            builder.AddAttribute(2, "Style", "min-width: 500px;");
            builder.AddAttribute(3, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudItem>(4);
                content.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(6);
                    item.AddAttribute(7, "Class", "pa-3");
                    item.AddAttribute(8, "Variant", Variant.Outlined);
                    item.AddAttribute(9, "Color", Color.Primary);
                    item.AddAttribute(10, "Style", "background-color: transparent;color: white");
                    item.AddAttribute(11, "For", (Expression<Func<string>>)(() => value));
                    // With Immediate set, value is updated on each keystroke rather than on blur,
                    // so Create sees the latest text.
                    item.AddAttribute(12, "Immediate", true);
                    item.AddAttribute(13, "Label", "Filter Name");
                    item.AddAttribute(14, "Value", value);
                    // The callback is created with this as its receiver, so this component
                    // re-renders after each change and passes the new value back in at sequence
                    // 14.
                    item.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, newValue => { value = newValue; }));
                    item.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(16, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(17);
                actions.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Create));
                actions.AddAttribute(19, "Variant", Variant.Filled);
                actions.AddAttribute(20, "Color", Color.Success);
                actions.AddAttribute(21, "Disabled", _processing);
                actions.AddAttribute(22, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MudText>(23);
                    button.AddAttribute(24, "ChildContent", (RenderFragment)(text => text.AddContent(25, "Create Filter")));
                    button.CloseComponent();
                }));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(26);
                actions.AddAttribute(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(28, "Variant", Variant.Filled);
                actions.AddAttribute(29, "Color", Color.Error);
                actions.AddAttribute(30, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MudText>(31);
                    button.AddAttribute(32, "ChildContent", (RenderFragment)(text => text.AddContent(33, "Cancel")));
                    button.CloseComponent();
                }));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // The position is set on the injected snackbar service's configuration, so later
            // snackbars from that service use it too, not just this dialog's.
            Snackbar.Configuration.PositionClass = "mud-snackbar-location-top-center";
        }

        async Task Create()
        {
            // Only null or "" is rejected. A name of "  " passes and becomes a filter.
            if (string.IsNullOrEmpty(value))
            {
                Snackbar.Add("Name cannot be blank!", Severity.Error);
                return;
            }
            // The button reads this on render. Blazor re-renders when the handler first yields at
            // an await, so from then on the button shows as disabled.
            _processing = true;
            // Filters is the caller's own list, so the caller sees the new entry even before the
            // dialog closes. The entry starts with a fresh Guid, the Setup tag and empty Filters
            // and Servers collections.
            Filters.Add(new AdminFilter
            {
                Id = Guid.NewGuid(),
                Tag = ReportTag.Setup,
                FilterName = value,
                Filters = new(),
                Servers = new()
            });

            // If either update throws, the filter has already been added to the list, but the
            // dialog stays open.
            await Website.Client.Pages.Pages.Configuration.Configuration._instance.UpdateConfig(false);
            await Website.Client.Pages.Pages.Configuration.Configuration._instance.UpdateState();
            // Ok(true) lets the caller tell a created filter apart from Cancel's cancelled result.
            MudDialog.Close(DialogResult.Ok(true));
        }


        void Cancel() => MudDialog.Cancel();

        [Inject]
        ISnackbar Snackbar { get; set; }

        [Inject]
        HttpClient httpClient { get; set; }
    }
}
