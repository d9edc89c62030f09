/*
 * Backs a confirmation dialog for deleting one team config. Confirming removes Config from the
 * shared Configs list, has the configuration instance run UpdateConfig and then UpdateState, and
 * closes the dialog with an Ok result. Cancelling closes it and leaves the list unchanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using MudBlazor;
using System.Net.Http;
using System.Net.Http.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Website.Shared.Configuration;

namespace Website.Client.Pages.Pages.Components
{

    [Authorize]
    public partial class DeleteTeamConfig
    {
        private bool _processing = false;
        [Parameter] public AntiTeamConfig Config { get; set; }
        [Parameter] public List<AntiTeamConfig> Configs { get; set; }
        [CascadingParameter] MudDialogInstance MudDialog { get; set; }

        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private HttpClient httpClient { get; set; }

        protected override async Task OnInitializedAsync()
        {
            Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
        }

        private async Task Confirm()
        {
            // The removal comes before both update calls so that they see the list without this
            // entry. Remove matches by the list's equality check and does nothing if no item
            // matches.
            Configs.Remove(Config);
            await Configuration.Configuration._instance.UpdateConfig();
            await Configuration.Configuration._instance.UpdateState();
            MudDialog.Close(DialogResult.Ok(true));
        }

        private void Cancel() => MudDialog.Cancel();

    }
}
