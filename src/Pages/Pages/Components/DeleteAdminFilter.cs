/*
 * Confirmation dialog for removing one admin filter. Confirm removes the filter from the list the
 * caller passed in, then asks the shared Configuration instance to update its config and then its
 * state. It then closes the dialog with Ok(true). Cancel closes it with no change. The dialog has
 * only action buttons and no body content.
 */
using MudBlazor;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Website.Shared.Configuration;
using Website.Client.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Website.Client.Pages.Pages.Components
{
    [Authorize]
    public class DeleteAdminFilter : ComponentBase
    {
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
        /// <summary>
        /// The filter to remove and the list it is removed from; both come from the opener, and the
        /// list is edited in place.
        /// </summary>
        [Parameter] public AdminFilter Filter { get; set; }
        [Parameter] public List<AdminFilter> Filters { get; set; }
        [Inject] private HttpClient httpClient { get; set; }
        [Inject] ISnackbar Snackbar { get; set; }
        private string value;
        bool _processing;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "Class", "mx-lg-auto");
            builder.AddAttribute(2, "Style", "min-width: 500px;");
            builder.AddAttribute(3, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(4);
                actions.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
                actions.AddAttribute(6, "Variant", Variant.Filled);
                actions.AddAttribute(7, "Color", Color.Success);
                actions.AddAttribute(8, "Disabled", _processing);
                actions.AddAttribute(9, "ChildContent", (RenderFragment)(label =>
                {
                    label.OpenComponent<MudText>(10);
                    label.AddAttribute(11, "ChildContent", (RenderFragment)(text => text.AddContent(12, "Confirm")));
                    label.CloseComponent();
                }));
                actions.CloseComponent();
                actions.AddMarkupContent(13, "\r\n        ");
                actions.OpenComponent<MudButton>(14);
                actions.AddAttribute(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(16, "Variant", Variant.Filled);
                actions.AddAttribute(17, "Color", Color.Error);
                actions.AddAttribute(18, "ChildContent", (RenderFragment)(label =>
                {
                    label.OpenComponent<MudText>(19);
                    label.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddContent(21, "Cancel")));
                    label.CloseComponent();
                }));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Places the injected snackbar service's messages at top-center.
            Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
        }
        private async Task Confirm()
        {
            // List.Remove deletes the first element equal to Filter and leaves the list unchanged
            // if none matches; the edit lands in the caller's list and stays even if a later call
            // throws.
            Filters.Remove(Filter);
            // Both calls are awaited in turn, so UpdateConfig finishes before UpdateState starts,
            // and both run after the list edit.
            await Configuration.Configuration._instance.UpdateConfig(false);
            await Configuration.Configuration._instance.UpdateState();
            // Reached only when both configuration calls succeed; otherwise the exception
            // propagates and the dialog stays open.
            MudDialog.Close(DialogResult.Ok(true));
        }

        private void Cancel()
        {
            // Closes with a cancelled result and leaves Filters untouched.
            MudDialog.Cancel();
        }
    }
}
