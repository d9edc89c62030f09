/*
 * Renders a dialog for editing a server's anti-team settings: an on/off switch, a group limit, and
 * a choice among the supplied configs or none. Each control writes straight into the Server
 * parameter when it changes. The caller's ServerInfo object therefore holds the edits while the
 * dialog is open, and Cancel does not roll them back. Save checks the group limit, sends the
 * server with the current user's organization, and closes the dialog with an Ok(true) result.
 * Cancel closes it as cancelled.
 */
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Website.Shared.Configuration;
using Website.Shared.Models;
using Website.Shared.Models.Database;
using Website.Client.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Website.Client.Pages.Pages.Components
{

    [Authorize]
    public class AntiteamConfigDialog : ComponentBase
    {
        [Inject] private ClientUserProvider UserProvider { get; set; }
        [Inject] private HttpClient httpClient { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }
        /// <summary>
        /// Supplied by the enclosing MudBlazor dialog host; Submit and Cancel use it to close the
        /// dialog and hand a result back to whoever opened it.
        /// </summary>
        [CascadingParameter] MudDialogInstance MudDialog { get; set; }

        [Parameter]
        public ServerInfo Server { get; set; }

        /// <summary>
        /// Options for the config picker; it must be non-null whenever the dialog renders, since
        /// the item loop enumerates it directly.
        /// </summary>
        [Parameter]
        public List<AntiTeamConfig> Configs { get; set; }

        /// <summary>
        /// The render tree is built by hand, and each integer passed to Open/Add is a sequence
        /// number Blazor uses to diff renders, so each must stay fixed for its place in the source
        /// rather than be computed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "Style", "min-width: 500px;");
            builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudSwitch<bool>>(3);
                content.AddAttribute(4, "Class", "pa-3");
                content.AddAttribute(5, "Style", "background-color: transparent;color: white");
                content.AddAttribute(6, "Label", "Enable anti-team");
                content.AddAttribute(7, "Color", Color.Success);
                content.AddAttribute(8, "Value", Server.AntiteamEnabled);
                // Assigning into Server itself, not into a local copy, is what makes the chosen
                // value reach Submit.
                content.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { Server.AntiteamEnabled = value; }));
                content.CloseComponent();
                content.AddMarkupContent(10, "\r\n        ");

                content.OpenComponent<MudNumericField<int>>(11);
                content.AddAttribute(12, "Class", "pa-3");
                content.AddAttribute(13, "Label", "Group Limit");
                content.AddAttribute(14, "Variant", Variant.Outlined);
                // Min keeps the field from stepping below 1, but Submit still rechecks the stored
                // value before saving.
                content.AddAttribute(15, "Min", 1);
                content.AddAttribute(16, "Value", Server.AntiteamGrouplimit);
                content.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { Server.AntiteamGrouplimit = value; }));
                content.CloseComponent();
                content.AddMarkupContent(18, "\r\n        ");

                content.OpenComponent<MudSelect<Guid>>(19);
                content.AddAttribute(20, "Class", "pa-3");
                // For gives MudBlazor an expression naming the bound property, tying the select to
                // Server.AntiteamConfig for its validation.
                content.AddAttribute(21, "For", (Expression<Func<Guid>>)(() => Server.AntiteamConfig));
                content.AddAttribute(22, "Variant", Variant.Outlined);
                content.AddAttribute(23, "Label", "Configs");
                content.AddAttribute(24, "Value", Server.AntiteamConfig);
                content.AddAttribute(25, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => { Server.AntiteamConfig = value; }));
                content.AddAttribute(26, "ChildContent", (RenderFragment)(items =>
                {
                    // Each config becomes an option keyed by its Id and labelled with its
                    // ConfigName; sequence numbers 27 to 30 repeat for every item, which Blazor
                    // allows inside a loop.
                    foreach (var config in Configs)
                    {
                        items.OpenComponent<MudSelectItem<Guid>>(27);
                        items.AddAttribute(28, "Value", config.Id);
                        items.AddAttribute(29, "ChildContent", (RenderFragment)(text => text.AddContent(30, config.ConfigName)));
                        items.CloseComponent();
                    }
                    // A trailing None option carries Guid.Empty, so choosing it stores the empty
                    // Guid in Server.AntiteamConfig.
                    items.OpenComponent<MudSelectItem<Guid>>(31);
                    items.AddAttribute(32, "Value", Empty);
                    items.AddAttribute(33, "ChildContent", (RenderFragment)(text => text.AddContent(34, "None")));
                    items.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(35, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(36);
                actions.AddAttribute(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(38, "ChildContent", (RenderFragment)(text => text.AddContent(39, "Cancel")));
                actions.CloseComponent();
                actions.AddMarkupContent(40, "\r\n        ");
                actions.OpenComponent<MudButton>(41);
                actions.AddAttribute(42, "Color", Color.Success);
                actions.AddAttribute(43, "Variant", Variant.Filled);
                actions.AddAttribute(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                actions.AddAttribute(45, "ChildContent", (RenderFragment)(text => text.AddContent(46, "Save")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private async Task Submit()
        {
            // Example: a limit of 0 shows the error snackbar and returns, leaving the dialog open
            // with nothing sent.
            if (Server.AntiteamGrouplimit <= 0)
            {
                Snackbar.Add("Error: Group limit must be above 0!", Severity.Error);
                return;
            }
            // If this call throws, the Close below is skipped and the dialog stays open.
            await DataCoreDTO.UpdateServerAntiteam(httpClient, Server, UserProvider.User.CurrentOrg);
            this.MudDialog.Close(DialogResult.Ok(true));
        }

        private void Cancel()
        {
            MudDialog.Cancel();
        }
        protected override async Task OnInitializedAsync()
        {
            // Moves the injected snackbar service's messages to top-center, so the validation
            // error from Submit appears there.
            Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
        }
        /// <summary>
        /// Value of the None option, held in a field so the render lambda can refer to it.
        /// </summary>
        private Guid Empty = Guid.Empty;



    }
}
