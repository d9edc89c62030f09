/*
 * Edits or deletes a stash entry that the parent passes in, along with the list that holds it.
 * Both actions ask the shared Configuration instance to update config and state, then close the
 * dialog with an Ok result.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Net.Http.Json;
using Website.Client.Pages.Pages.Configuration;
using Website.Shared.Configuration;
using Website.Shared.Models;

namespace Website.Client.Pages.Pages.Components
{
    [Authorize]
    public partial class StashEditDialog
    {
        [Parameter]
        public List<StashItem> StashItems { get; set; }
        [Parameter]
        public StashItem StashItem { get; set; }

        [CascadingParameter]
        MudDialogInstance MudDialog { get; set; }

        [Inject]
        private ISnackbar Snackbar { get; set; }

        [Inject]
        private HttpClient httpClient { get; set; }

        private bool _processing = false;
        protected override async Task OnInitializedAsync( )
        {
            Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
        }

        private async Task EditItem( )
        {
            // Nothing is copied here, so any change must already be on the StashItem object the
            // parent passed in.
            Snackbar.Add("Item has been updated!", Severity.Success);
            await Website.Client.Pages.Pages.Configuration.Configuration._instance.UpdateConfig(false);
            await Website.Client.Pages.Pages.Configuration.Configuration._instance.UpdateState();
            MudDialog.Close(DialogResult.Ok(true));
        }

        private async Task Delete( )
        {
            // Remove takes out the first element equal to StashItem and leaves the list unchanged
            // if there is none.
            StashItems.Remove(StashItem);
            Snackbar.Add("Item has been deleted!", Severity.Success);
            await Website.Client.Pages.Pages.Configuration.Configuration._instance.UpdateConfig(false);
            await Website.Client.Pages.Pages.Configuration.Configuration._instance.UpdateState();
            MudDialog.Close(DialogResult.Ok(true));
            StateHasChanged();
        }
    }
}
