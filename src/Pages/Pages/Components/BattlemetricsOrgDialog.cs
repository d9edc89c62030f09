/*
 * Lets the user link an organization to one of the Battlemetrics organizations that its stored
 * token can reach. On initialization it fetches the list by organization id and preselects the
 * entry whose ID matches the organization's current bm_id. It then clears the loading flag so the
 * next render swaps the spinner for the picker. Each render shows one of three states: a spinner
 * while loading, a hint when the list is null or empty, or a select of the fetched orgs. Save
 * sends the selected org's ID with the organization id and closes with Ok(true); Cancel closes
 * without a request.
 */
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Website.Shared.Configuration;
using Website.Shared.Models;
using Website.Shared.Models.Database;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Website.Client.Services;
using System.Net.Http.Json;

namespace Website.Client.Pages.Pages.Components
{

    [Authorize]
    public class BattlemetricsOrgDialog : ComponentBase
    {
        [Inject] private ClientUserProvider UserProvider { get; set; }
        [Inject] private HttpClient httpClient { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }
        [CascadingParameter] MudDialogInstance MudDialog { get; set; }

        [Parameter]
        public Organization Organization { get; set; }

        /// <summary>
        /// BattlemetricsOrg is set either by the preselection in OnInitializedAsync or by the
        /// select's ValueChanged, and stays null when nothing matches.
        /// </summary>
        private List<BattlemetricsOrg> BattlemetricsOrgs;
        private BattlemetricsOrg BattlemetricsOrg;

        /// <summary>
        /// Sequence numbers stay fixed per source position for Blazor's diffing, including the 21
        /// and 22 pair that repeats for every select item.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "Style", "min-width: 500px;");
            builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
            {
                // Returning early from the fragment renders only the spinner; OnInitializedAsync
                // clears PageLoading once the fetch finishes, and Blazor re-renders after that
                // method completes.
                if (PageLoading)
                {
                    content.OpenComponent<MudProgressCircular>(3);
                    content.AddAttribute(4, "Color", Color.Primary);
                    content.AddAttribute(5, "Style", "height:100px;width:100px;margin-left: 40%;margin-top: 10%");
                    content.AddAttribute(6, "Indeterminate", true);
                    content.CloseComponent();
                    return;
                }
                // Covers both a null and an empty fetch result, pointing the user to add a token
                // with the needed permissions.
                if (BattlemetricsOrgs == null || BattlemetricsOrgs.Count == 0)
                {
                    content.OpenComponent<MudText>(7);
                    content.AddAttribute(8, "Typo", Typo.h6);
                    content.AddAttribute(9, "Class", "mb-4");
                    content.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, "Could not find any orgs, please click edit org and add a battlemetrics token, and ensure it has the proper perms.")));
                    content.CloseComponent();
                    return;
                }
                content.OpenComponent<MudSelect<BattlemetricsOrg>>(12);
                content.AddAttribute(13, "Class", "pa-3");
                // Items carry no child content, so the select relies on this converter to show
                // each org by its name.
                content.AddAttribute(14, "ToStringFunc", converter);
                content.AddAttribute(15, "Label", "Select An Organization");
                content.AddAttribute(16, "Variant", Variant.Filled);
                content.AddAttribute(17, "AnchorOrigin", Origin.BottomCenter);
                content.AddAttribute(18, "Value", BattlemetricsOrg);
                content.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<BattlemetricsOrg>(this, value => { BattlemetricsOrg = value; }));
                content.AddAttribute(20, "ChildContent", (RenderFragment)(items =>
                {
                    foreach (var org in BattlemetricsOrgs)
                    {
                        items.OpenComponent<MudSelectItem<BattlemetricsOrg>>(21);
                        items.AddAttribute(22, "Value", org);
                        items.CloseComponent();
                    }
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(23, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(24);
                actions.AddAttribute(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(26, "ChildContent", (RenderFragment)(text => text.AddContent(27, "Cancel")));
                actions.CloseComponent();
                actions.AddMarkupContent(28, "\r\n        ");
                actions.OpenComponent<MudButton>(29);
                actions.AddAttribute(30, "Color", Color.Success);
                actions.AddAttribute(31, "Variant", Variant.Filled);
                actions.AddAttribute(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                actions.AddAttribute(33, "ChildContent", (RenderFragment)(text => text.AddContent(34, "Save")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private async Task Submit()
        {
            // With no selection, Save does nothing: no request is made and the dialog stays open.
            if (BattlemetricsOrg == null)
                return;
            await DataCoreDTO.UpdateBattlemetricsID(httpClient, BattlemetricsOrg.ID, Organization.id);
            MudDialog.Close(DialogResult.Ok(true));
        }

        private void Cancel()
        {
            MudDialog.Cancel();
        }
        protected override async Task OnInitializedAsync()
        {
            BattlemetricsOrgs = await DataCoreDTO.GetBattlemetricsOrgs(httpClient, Organization.id);
            // Linear search: the first org whose ID equals bm_id becomes the preselected value,
            // and with no match the select starts empty.
            foreach (var org in BattlemetricsOrgs)
            {
                if (Organization.bm_id == org.ID)
                {
                    BattlemetricsOrg = org;
                    break;
                }
            }
           
            Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
            // Cleared last, so the spinner stays up until both the fetch and the preselection are
            // done.
            PageLoading = false;

        }

        /// <summary>
        /// Static so it can initialise the converter field below, because field initializers cannot
        /// refer to instance members.
        /// </summary>
        private static string GetOrgName(BattlemetricsOrg org)
        {
            return org.name;
        }
        /// <summary>
        /// Starts true so the first render, which can happen before the fetch completes, shows the
        /// spinner.
        /// </summary>
        bool PageLoading = true;
        private Func<BattlemetricsOrg, string> converter = GetOrgName;

    }
}
