/*
 * Renders, in C# instead of Razor markup, a modal dialog that edits one server's override
 * settings: two on/off switches and sixteen numeric channel ID fields. Each control reads its
 * current value from Server.Overrides at render time and writes edits straight back into that same
 * object through a setter lambda, so the ServerInfo passed in is changed in place as the user
 * types. Save sends the whole Server to DataCoreDTO.UpdateServerOverrides with the user's current
 * org, then closes the dialog with an Ok(true) result. Cancel only dismisses the dialog and sends
 * nothing.
 */
using MudBlazor;
using System;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Website.Client.Services;
using Website.Shared.Models;
using Website.Shared.Models.Database;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;

namespace Website.Client.Pages.Pages.Components
{
    [Authorize]
    public class ServerOverridesDialog : ComponentBase
    {
        /// <summary>
        /// One inline style shared by every switch and text field: a transparent background with
        /// white text.
        /// </summary>
        const string FieldStyle = "background-color: transparent;color: white";

        /// <summary>
        /// The MudBlazor dialog host cascades this value down, and Submit and Cancel use it to
        /// close the dialog, so the component is meant to be opened through the dialog service.
        /// </summary>
        [CascadingParameter] MudDialogInstance MudDialog { get; set; }
        /// <summary>
        /// Must be set, with a non-null Overrides, before the first render, because every field
        /// reads Server.Overrides directly.
        /// </summary>
        [Parameter] public ServerInfo Server { get; set; }
        /// <summary>
        /// Read only in Submit, to get the current user's org.
        /// </summary>
        [Inject] ClientUserProvider UserProvider { get; set; }
        [Inject] HttpClient httpClient { get; set; }

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer's diff can match frames across
        /// renders. Numbering continues through the nested fragments (4 to 27 for content, 28 to 38
        /// for actions) even though each fragment gets its own builder.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "Style", "min-width: 600px;");
            builder.AddAttribute(2, "Gutters", false);
            builder.AddAttribute(3, "DialogContent", (RenderFragment)(dialogContent =>
            {
                dialogContent.OpenComponent<MudContainer>(4);
                // Caps the field list at 300px and scrolls the rest, so the long list of channel
                // fields does not stretch the dialog.
                dialogContent.AddAttribute(5, "Style", "max-height: 300px; overflow-y: scroll");
                dialogContent.AddAttribute(6, "ChildContent", (RenderFragment)(container =>
                {
                    container.OpenComponent<MudCardContent>(7);
                    container.AddAttribute(8, "ChildContent", (RenderFragment)(fields =>
                    {
                        // Each helper call takes its own outer sequence number and wraps its
                        // frames in a region, so the helpers can reuse inner numbers starting at 0
                        // without clashing.
                        AddSwitch(fields, 9, "Disable demo recording", Server.Overrides.DisableDemos, value => Server.Overrides.DisableDemos = value);
                        AddSwitch(fields, 10, "Disable farming alerts", Server.Overrides.DisableFarmingAlerts, value => Server.Overrides.DisableFarmingAlerts = value);
                        // Channel fields get both a getter expression for MudTextField's For
                        // binding and the current value. For example, typing 123 runs the setter
                        // and stores 123 in CheatChannelID right away.
                        AddChannelField(fields, 11, "ChannelID where cheat alerts will be sent", () => Server.Overrides.CheatChannelID, Server.Overrides.CheatChannelID, value => Server.Overrides.CheatChannelID = value);
                        AddChannelField(fields, 12, "ChannelID where teaming alerts will be sent", () => Server.Overrides.TeamAlertsChannelID, Server.Overrides.TeamAlertsChannelID, value => Server.Overrides.TeamAlertsChannelID = value);
                        AddChannelField(fields, 13, "ChannelID where teaming reports will be sent", () => Server.Overrides.TeamReportsChannelID, Server.Overrides.TeamReportsChannelID, value => Server.Overrides.TeamReportsChannelID = value);
                        AddChannelField(fields, 14, "ChannelID where player stash alerts will be sent", () => Server.Overrides.PlayerStashChannelID, Server.Overrides.PlayerStashChannelID, value => Server.Overrides.PlayerStashChannelID = value);
                        AddChannelField(fields, 15, "ChannelID where bait stash alerts will be sent", () => Server.Overrides.BaitStashChannelID, Server.Overrides.BaitStashChannelID, value => Server.Overrides.BaitStashChannelID = value);
                        AddChannelField(fields, 16, "ChannelID where VPN alerts will be sent", () => Server.Overrides.VPNChannelID, Server.Overrides.VPNChannelID, value => Server.Overrides.VPNChannelID = value);
                        AddChannelField(fields, 17, "ChannelID where banned alt alerts will be sent", () => Server.Overrides.BannedAltChannelID, Server.Overrides.BannedAltChannelID, value => Server.Overrides.BannedAltChannelID = value);
                        AddChannelField(fields, 18, "ChannelID where auto ban alerts will be sent", () => Server.Overrides.TeamAutoBanChannelID, Server.Overrides.TeamAutoBanChannelID, value => Server.Overrides.TeamAutoBanChannelID = value);
                        AddChannelField(fields, 19, "ChannelID where note logs will be sent", () => Server.Overrides.TeamNoteChannelID, Server.Overrides.TeamNoteChannelID, value => Server.Overrides.TeamNoteChannelID = value);
                        AddChannelField(fields, 20, "ChannelID where temp ban alerts will be sent", () => Server.Overrides.TeamTempBanChannelID, Server.Overrides.TeamTempBanChannelID, value => Server.Overrides.TeamTempBanChannelID = value);
                        AddChannelField(fields, 21, "ChannelID where sign logs will be sent", () => Server.Overrides.SignChannelID, Server.Overrides.SignChannelID, value => Server.Overrides.SignChannelID = value);
                        AddChannelField(fields, 22, "ChannelID where firework logs will be sent", () => Server.Overrides.FireworkChannelID, Server.Overrides.FireworkChannelID, value => Server.Overrides.FireworkChannelID = value);
                        AddChannelField(fields, 23, "ChannelID where spraycan logs will be sent", () => Server.Overrides.SpraycanChannelID, Server.Overrides.SpraycanChannelID, value => Server.Overrides.SpraycanChannelID = value);
                        AddChannelField(fields, 24, "ChannelID where offensive content reports will be sent", () => Server.Overrides.OffensiveContentReportsChannelID, Server.Overrides.OffensiveContentReportsChannelID, value => Server.Overrides.OffensiveContentReportsChannelID = value);
                        AddChannelField(fields, 25, "ChannelID where offensive bag names will be sent", () => Server.Overrides.BagChannelID, Server.Overrides.BagChannelID, value => Server.Overrides.BagChannelID = value);
                        AddChannelField(fields, 26, "ChannelID where offensive shop names will be sent", () => Server.Overrides.ShopChannelID, Server.Overrides.ShopChannelID, value => Server.Overrides.ShopChannelID = value);
                        AddChannelField(fields, 27, "ChannelID where offensive notes will be sent", () => Server.Overrides.NoteChannelID, Server.Overrides.NoteChannelID, value => Server.Overrides.NoteChannelID = value);
                    }));
                    container.CloseComponent();
                }));
                dialogContent.CloseComponent();
            }));
            // The footer holds two buttons, unstyled Cancel first and then a filled green Save.
            builder.AddAttribute(28, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(29);
                actions.AddAttribute(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(31, "ChildContent", (RenderFragment)(content => content.AddContent(32, "Cancel")));
                actions.CloseComponent();
                actions.OpenComponent<MudButton>(33);
                actions.AddAttribute(34, "Color", Color.Success);
                actions.AddAttribute(35, "Variant", Variant.Filled);
                actions.AddAttribute(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                actions.AddAttribute(37, "ChildContent", (RenderFragment)(content => content.AddContent(38, "Save")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds one labelled switch. The value shown is the one passed at render time, and a
        /// toggle is written back through setValue.
        /// </summary>
        void AddSwitch(RenderTreeBuilder builder, int sequence, string label, bool value, Action<bool> setValue)
        {
            // The region gives this helper its own sequence-number scope under the caller's
            // number.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSwitch<bool>>(0);
            builder.AddAttribute(1, "Class", "pa-3");
            builder.AddAttribute(2, "Style", FieldStyle);
            builder.AddAttribute(3, "Label", label);
            builder.AddAttribute(4, "Color", Color.Success);
            builder.AddAttribute(5, "Value", value);
            // Because the callback is created with this component as receiver, invoking it also
            // re-renders this dialog, so the switch shows the new value.
            builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds one text field typed as ulong, so entered text is converted to an unsigned 64-bit
        /// channel ID before setValue receives it.
        /// </summary>
        void AddChannelField(RenderTreeBuilder builder, int sequence, string label, Expression<Func<ulong>> field, ulong value, Action<ulong> setValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTextField<ulong>>(0);
            builder.AddAttribute(1, "Class", "pa-3");
            builder.AddAttribute(2, "Style", FieldStyle);
            // The For expression ties the field to its model property, which MudBlazor uses for
            // its binding metadata.
            builder.AddAttribute(3, "For", field);
            // With Immediate set, ValueChanged fires as the user types instead of only when the
            // field loses focus.
            builder.AddAttribute(4, "Immediate", true);
            builder.AddAttribute(5, "Label", label);
            builder.AddAttribute(6, "Value", value);
            builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<ulong>(this, setValue));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The update is awaited before Close runs. If the request throws, the exception leaves the
        /// method before Close, and the dialog stays open.
        /// </summary>
        async Task Submit()
        {
            // Sends the whole Server object, including every edit already made in place, for the
            // org selected on the current user.
            await DataCoreDTO.UpdateServerOverrides(httpClient, Server, UserProvider.User.CurrentOrg);
            // Ok(true) lets the code that opened the dialog tell a save apart from a cancel.
            MudDialog.Close(DialogResult.Ok(true));
        }
        /// <summary>
        /// Closes the dialog with a cancelled result and makes no HTTP call.
        /// </summary>
        void Cancel() => MudDialog.Cancel();
    }
}
