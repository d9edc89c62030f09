/*
 * Backs a dialog that edits or deletes the sharing agreement stored under an organization Guid. On
 * start it loads the user's current org, or shows an error and redirects when there is none. It
 * then loads that org's ban lists and preselects the first one. The add and remove rule actions
 * change Agreement.BanListOptions in memory for the selected list. EditItem and Delete save
 * through the configuration instance's UpdateConfig and UpdateState, then close the dialog with
 * Ok.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using MudBlazor;
using System.Net.Http;
using System.Net.Http.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Website.Shared.Models;
using Website.Shared.Models.Database;
using Website.Shared.Configuration;
using System.Linq;

namespace Website.Client.Pages.Pages.Components
{
    [Authorize]
    public partial class EditAgreementDialog
    {
        /// <summary>
        /// Turns a ban list into its name for display as text.
        /// </summary>
        private Func<BanList, string> bconverter = GetFilterName;

        private Organization? ActiveOrg = null;

        private bool _processing = false;
        [Parameter] public Guid Organization { get; set; }
        [Parameter] public SharingAgreement Agreement { get; set; }
        [Parameter] public Dictionary<Guid, SharingAgreement> Agreements { get; set; }
        [CascadingParameter] MudDialogInstance MudDialog { get; set; }

        // Inject the ISnackbar for the delete function
        [Inject] private NavigationManager navMan { get; set; }
        [Inject] private Website.Client.Services.ClientUserProvider UserProvider { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private HttpClient httpClient { get; set; }

        BanList banList;
        private List<BanList> banLists = new();

        protected override async Task OnInitializedAsync()
        {
            ActiveOrg = await DataCoreDTO.GetCurrentOrg(httpClient, UserProvider.User);

            if (ActiveOrg == null)
            {
                // The early return skips loading ban lists, so banLists stays empty and banList
                // stays null.
                Snackbar.Add("You must create or join an org to access that page!", Severity.Error);
                navMan.NavigateTo("/personal/organizations");
                return;
            }

            banLists = await DataCoreDTO.GetBanLists(httpClient, ActiveOrg.id);

            // If the org has no ban lists, banList is null, and both rule actions refuse with an
            // error.
            banList = banLists.FirstOrDefault();
            Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
        }

        private static string GetFilterName(BanList list) => list.name;


        /// <summary>
        /// Nothing is changed here, because the rule actions already edited Agreement in place.
        /// This method only saves and closes, and it shows the success message before the saves
        /// finish.
        /// </summary>
        private async Task EditItem()
        {
            Snackbar.Add("Item has been updated!", Severity.Success);
            await Configuration.Configuration._instance.UpdateConfig();
            await Configuration.Configuration._instance.UpdateState();
            MudDialog.Close(DialogResult.Ok(true));
        }

        private async Task Delete()
        {
            // The entry is removed by the Organization key rather than by the Agreement object.
            // Nothing happens if the key is absent.
            Agreements.Remove(Organization);
            Snackbar.Add("Item has been deleted!", Severity.Success);
            await Configuration.Configuration._instance.UpdateConfig();
            await Configuration.Configuration._instance.UpdateState();
            MudDialog.Close(DialogResult.Ok(true));
            StateHasChanged();
        }


        private async Task AddListRule(Rule rule)
        {
            if(banList == null)
            {
                Snackbar.Add("You have not selected a ban list.", Severity.Error);
                return;
            }

            // Only an exact pair of list ID and rule counts as a duplicate. The same list can
            // still gain a rule with a different value, so one list can hold several rules.
            if(Agreement.BanListOptions.Any(x => x.ID == banList.ID && x.Rule == rule))
            {
                Snackbar.Add("You already have an identical rule for that ban list.", Severity.Error);
                return;
            }


            Agreement.BanListOptions.Add(new()
            {
                ID = banList.ID,
                Name = banList.name,
                Rule = rule
            });

            Snackbar.Add("Rule has been added.", Severity.Success);
        }
        private async Task RemoveListRule()
        {
            if (banList == null)
            {
                Snackbar.Add("You have not selected a ban list.", Severity.Error);
                return;
            }

            if (!Agreement.BanListOptions.Where(x => x.ID == banList.ID).Any())
            {
                Snackbar.Add("Could not find a rules for that ban list.", Severity.Error);
                return;
            }


            // This drops every rule for the selected list, whatever its value. The change stays in
            // memory until EditItem saves it.
            Agreement.BanListOptions.RemoveAll(x => x.ID == banList.ID);

            Snackbar.Add("Rule has been removed.", Severity.Success);
        }
    }
}
