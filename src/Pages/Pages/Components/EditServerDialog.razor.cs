/*
 * Edits a server's address and port in a dialog. On init, the passed Server's values are copied
 * into local fields the form edits. Submit stops with an error snackbar when neither value
 * changed; otherwise it sends both to DataCoreDTO.UpdateServer with the user's current org and
 * closes with an Ok(true) result.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using Website.Client.Services;
using Website.Shared.Models;
using Website.Shared.Models.Database;

namespace Website.Client.Pages.Pages.Components
{
    [Authorize]
    public partial class EditServerDialog
    {
        [CascadingParameter]
        private MudDialogInstance MudDialog { get; set; } = null!;

        [Parameter]
        public ServerInfo Server { get; set; } = null!;

        /// <summary>
        /// Working copies, so form edits do not write to Server directly.
        /// </summary>
        private string Address = string.Empty;
        private int Port;

        [Inject]
        private ClientUserProvider UserProvider { get; set; } = null!;

        [Inject]
        private HttpClient httpClient { get; set; } = null!;

        [Inject]
        private ISnackbar Snackbar { get; set; } = null!;

        private async Task Submit()
        {
            // validate that we made changes to the config
            if (Server.Address == Address && Server.Port == Port)
            {
                // Nothing is sent and the dialog stays open.
                Snackbar.Add("You have not changed any values.", Severity.Error);
                return;
            }
            await DataCoreDTO.UpdateServer(httpClient, Server, UserProvider.User.CurrentOrg, Address, Port);
            // Reached only after the update call completes; an exception from it skips closing.
            MudDialog.Close(DialogResult.Ok(true));
        }

        private void Cancel()
        => MudDialog.Cancel();

        protected override async Task OnInitializedAsync()
        {
            Snackbar.Configuration.PositionClass = "mud-snackbar-location-top-center";

            Address = Server.Address;
            Port = Server.Port;
        }
    }
}
