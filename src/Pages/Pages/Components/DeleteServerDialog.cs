/*
 * Confirmation dialog for deleting a server; the caller supplies its message, the confirm button's
 * label and the confirm button's colour through parameters. Confirming sends the server with the
 * current user's organization to the delete call. It then closes the dialog with Ok(true) so the
 * opener can react. Cancel closes it as cancelled without any request.
 */
using MudBlazor;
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
    public class DeleteServerDialog : ComponentBase
    {
        [Inject] private ClientUserProvider UserProvider { get; set; }
        [Inject] private HttpClient httpClient { get; set; }
        [CascadingParameter] MudDialogInstance MudDialog { get; set; }
        /// <summary>
        /// ContentText is shown as plain text in the body, while ButtonText and Color style the
        /// confirm button; all three come from whoever opens the dialog.
        /// </summary>
        [Parameter] public string ContentText { get; set; }
        [Parameter] public string ButtonText { get; set; }
        [Parameter] public Color Color { get; set; }

        [Parameter]
        public ServerInfo Server { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudText>(2);
                content.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(4, ContentText)));
                content.CloseComponent();
            }));
            builder.AddAttribute(5, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(6);
                actions.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, "Cancel")));
                actions.CloseComponent();
                actions.AddMarkupContent(10, "\r\n        ");
                actions.OpenComponent<MudButton>(11);
                actions.AddAttribute(12, "Color", Color);
                actions.AddAttribute(13, "Variant", Variant.Filled);
                actions.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                actions.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, ButtonText)));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private async Task Submit()
        {
            // The organization is read from the injected user provider at click time, not passed
            // in as a parameter.
            await DataCoreDTO.DeleteServer(httpClient, Server, UserProvider.User.CurrentOrg);
            // Reached only after the delete call returns; if it throws, the dialog stays open and
            // no Ok result is sent.
            this.MudDialog.Close(DialogResult.Ok(true));
        }

        private void Cancel()
        {
            // Closes with a cancelled result, which the opener can tell apart from the Ok(true)
            // sent by Submit.
            MudDialog.Cancel();
        }
    }
}
