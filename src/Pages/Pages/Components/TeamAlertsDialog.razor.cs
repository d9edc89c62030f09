/*
 * Builds in code a MudBlazor dialog for editing one anti-team configuration: a card of ban-wide
 * switches, then one card per auto-ban parameter with switches and text fields. Every input's
 * setter lambda writes straight into the config object passed in, so edits change that shared
 * object as they happen, and Cancel leaves them in it. Save asks the static Configuration instance
 * to push and refresh state, then closes the dialog. Delete closes this dialog and opens a
 * DeleteTeamConfig dialog with the same config and list. The Add helpers wrap each piece in a
 * region, so their inner sequence numbers can restart at zero.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using System.Linq.Expressions;
using System.Net.Http.Json;
using Website.Client.Pages.Pages.Configuration;
using Website.Shared.Configuration;
using Website.Shared.Models;
using Website.Shared.Models.Database;

namespace Website.Client.Pages.Pages.Components {
	[Authorize]
	public class TeamAlertsDialog : ComponentBase
	{
		/// <summary>
		/// Shared by every switch and by three of the four text fields; Channel Override passes its
		/// own style string.
		/// </summary>
		private const string FieldStyle = "background-color: transparent;color: white";
		/// <summary>
		/// SVG path markup used as the start adornment icon on text fields that are given an
		/// adornment color.
		/// </summary>
		private const string LabelIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M3.5 18.99l11 .01c.67 0 1.27-.33 1.63-.84L20.5 12l-4.37-6.16c-.36-.51-.96-.84-1.63-.84l-11 .01L8.34 12 3.5 18.99z\"/>";

        /// <summary>
        /// The object all inputs read and write; it and its AutoBanRules and Parameters must be
        /// non-null before the first render.
        /// </summary>
        [Parameter] public AntiTeamConfig config { get; set; }
		/// <summary>
		/// Not used here except to be forwarded to the delete dialog.
		/// </summary>
		[Parameter] public List<AntiTeamConfig> configs { get; set; } 
		[CascadingParameter] private MudDialogInstance MudDialog { get; set; }
		/// <summary>
		/// Disables the Save button once Save starts; nothing here resets it, because the dialog
		/// closes afterwards.
		/// </summary>
		bool _processing = false;

		[Inject] IDialogService DialogService { get; set; } 
		[Inject] private ISnackbar Snackbar { get; set; }
		[Inject] HttpClient httpClient { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder) {
			builder.OpenComponent<MudDialog>(0);
			builder.AddAttribute(1, "Class", "mx-lg-auto");
			builder.AddAttribute(2, "Style", "min-width: 500px;");
			builder.AddAttribute(3, "DialogContent", (RenderFragment)BuildDialogContent);
			builder.AddAttribute(4, "DialogActions", (RenderFragment)BuildDialogActions);
			builder.CloseComponent();
		}

		private void BuildDialogContent(RenderTreeBuilder builder) {
			builder.OpenComponent<MudGrid>(0);
			builder.AddAttribute(1, "Style", "height: 600px;");
			builder.AddAttribute(2, "Class", "overflow-auto");
			builder.AddAttribute(3, "Justify", Justify.SpaceEvenly);
			builder.AddAttribute(4, "ChildContent", (RenderFragment)(grid => {
				// The ban card takes sequence 0 and every parameter card reuses sequence 1, as
				// Razor loops do; the regions keep their contents apart.
				AddCard(grid, 0, 12, title => title.AddMarkupContent(0, "<h1>Ban Config</h1>"), content => {
					AddSwitch(content, 0, "Enable/Disable auto-banning", Color.Error, config.AutoBanRules.Enabled, v => config.AutoBanRules.Enabled = v);
					AddSwitch(content, 1, "Ban entire team when auto-ban is triggered", Color.Error, config.AutoBanRules.TeamBan, v => config.AutoBanRules.TeamBan = v);
				});
				// A foreach variable is fresh on each iteration, so each card's lambdas write to
				// their own parameter.
				foreach (var alert in config.AutoBanRules.Parameters) {
					AddCard(grid, 1, 6, title => {
						title.OpenElement(0, "h1");
						title.AddContent(1, alert.Name);
						title.CloseElement();
					}, content => {
						AddSwitch(content, 0, "Enable this alert", Color.Success, alert.Enabled, v => alert.Enabled = v);
						AddSwitch(content, 1, "whether this alert auto-ban weight can be stacked", Color.Info, alert.Stackable, v => alert.Stackable = v);
						AddSwitch(content, 2, "Only trigger if the players have previous alerts", Color.Info, alert.DontShowAlone, v => alert.DontShowAlone = v);
						AddSwitch(content, 3, "Send alert to discord", Color.Info, alert.SendDiscordAlert, v => alert.SendDiscordAlert = v);
						AddSwitch(content, 4, "Only alert if all players are online", Color.Info, alert.OnlineOnly, v => alert.OnlineOnly = v);
						AddSwitch(content, 5, "Ignore entities attached to a recently raided base", Color.Info, alert.IgnoreRaidedBases, v => alert.IgnoreRaidedBases = v);
						AddSwitch(content, 6, "Ignore entities that dont have a codelock", Color.Info, alert.IgnoreUnlockedEntities, v => alert.IgnoreUnlockedEntities = v);
						// T is inferred from each property's type, so the field edits that type
						// directly; the expression names the bound property for MudBlazor.
						AddTextField(content, 7, "Role To Ping", Color.Primary, FieldStyle, () => alert.RoleToPing, alert.RoleToPing, v => alert.RoleToPing = v);
						AddTextField(content, 8, "Auto-Ban Weight", Color.Error, FieldStyle, () => alert.Weight, alert.Weight, v => alert.Weight = v);
						AddTextField(content, 9, "Amount To Trigger", Color.Success, FieldStyle, () => alert.AmountToTrigger, alert.AmountToTrigger, v => alert.AmountToTrigger = v);
						// A null color skips the adornment block in AddTextField, so this field
						// has no icon.
						AddTextField(content, 10, "Channel Override", null, "background-color: transparent;color: white;", () => alert.ChannelOverride, alert.ChannelOverride, v => alert.ChannelOverride = v);
					});
				}
			}));
			builder.CloseComponent();
		}

		private void BuildDialogActions(RenderTreeBuilder builder) {
			AddButton(builder, 0, "Delete", Color.Warning, false, EventCallback.Factory.Create<MouseEventArgs>(this, DeleteTeamConfig));
			// Bound to _processing, so Save cannot be clicked again while a save is running.
			AddButton(builder, 1, "Save", Color.Success, _processing, EventCallback.Factory.Create<MouseEventArgs>(this, Save));
			AddButton(builder, 2, "Cancel", Color.Error, false, EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
		}

		private static void AddCard(RenderTreeBuilder builder, int sequence, int size, RenderFragment title, RenderFragment body) {
			// The region gives the inner content its own sequence-number space. Size only applies
			// from md up: 12 spans the row, and 6 puts two cards per row. On xs and sm, cards are
			// always full width.
			builder.OpenRegion(sequence);
			builder.OpenComponent<MudItem>(0);
			builder.AddAttribute(1, "xs", 12);
			builder.AddAttribute(2, "sm", 12);
			builder.AddAttribute(3, "md", size);
			builder.AddAttribute(4, "lg", size);
			builder.AddAttribute(5, "xl", size);
			builder.AddAttribute(6, "ChildContent", (RenderFragment)(item => {
				item.OpenComponent<MudPaper>(0);
				item.AddAttribute(1, "Class", "border-solid mud-border-primary border-2 pa-4");
				item.AddAttribute(2, "Elevation", 15);
				item.AddAttribute(3, "ChildContent", (RenderFragment)(paper => {
					// The title fragment is rendered above the body, which sits inside
					// MudCardContent.
					paper.AddContent(0, title);
					paper.OpenComponent<MudCardContent>(1);
					paper.AddAttribute(2, "ChildContent", body);
					paper.CloseComponent();
				}));
				item.CloseComponent();
			}));
			builder.CloseComponent();
			builder.CloseRegion();
		}

		private void AddSwitch(RenderTreeBuilder builder, int sequence, string label, Color color, bool value, Action<bool> setter) {
			builder.OpenRegion(sequence);
			builder.OpenComponent<MudSwitch<bool>>(0);
			builder.AddAttribute(1, "Class", "pa-3");
			builder.AddAttribute(2, "Style", FieldStyle);
			builder.AddAttribute(3, "Label", label);
			builder.AddAttribute(4, "Color", color);
			builder.AddAttribute(5, "Checked", value);
			// Created with this as receiver, so the component re-renders after the setter runs and
			// the switch shows the new value.
			builder.AddAttribute(6, "CheckedChanged", EventCallback.Factory.Create<bool>(this, setter));
			builder.CloseComponent();
			builder.CloseRegion();
		}

		private void AddTextField<T>(RenderTreeBuilder builder, int sequence, string label, Color? adornmentColor, string style, Expression<Func<T>> field, T value, Action<T> setter) {
			builder.OpenRegion(sequence);
			builder.OpenComponent<MudTextField<T>>(0);
			builder.AddAttribute(1, "Class", "pa-3");
			builder.AddAttribute(2, "Variant", Variant.Outlined);
			// Sequences 3 to 5 are emitted only when a color is given; gaps in sequence numbers
			// are allowed.
			if (adornmentColor.HasValue) {
				builder.AddAttribute(3, "Adornment", Adornment.Start);
				builder.AddAttribute(4, "AdornmentIcon", LabelIcon);
				builder.AddAttribute(5, "AdornmentColor", adornmentColor.Value);
			}
			builder.AddAttribute(6, "Style", style);
			builder.AddAttribute(7, "For", field);
			// Immediate makes MudTextField push the value on each input change rather than on
			// blur.
			builder.AddAttribute(8, "Immediate", true);
			builder.AddAttribute(9, "Label", label);
			builder.AddAttribute(10, "Value", value);
			builder.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<T>(this, setter));
			builder.CloseComponent();
			builder.CloseRegion();
		}

		private static void AddButton(RenderTreeBuilder builder, int sequence, string label, Color color, bool disabled, EventCallback<MouseEventArgs> onClick) {
			builder.OpenRegion(sequence);
			builder.OpenComponent<MudButton>(0);
			builder.AddAttribute(1, "OnClick", onClick);
			builder.AddAttribute(2, "Variant", Variant.Filled);
			builder.AddAttribute(3, "Color", color);
			builder.AddAttribute(4, "Disabled", disabled);
			builder.AddAttribute(5, "ChildContent", (RenderFragment)(button => {
				button.OpenComponent<MudText>(0);
				button.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, label)));
				button.CloseComponent();
			}));
			builder.CloseComponent();
			builder.CloseRegion();
		}

		protected override async Task OnInitializedAsync() {
			// Runs on every dialog open and sets the position on the injected snackbar service's
			// configuration.
			Snackbar.Configuration.PositionClass = MudBlazor.Defaults.Classes.Position.TopCenter;
		}

		private async Task DeleteTeamConfig() {
			// This dialog is closed with an OK result before the confirmation dialog opens, so the
			// two are never shown together.
			MudDialog.Close(DialogResult.Ok(true));
			var options = new DialogOptions { CloseOnEscapeKey = true };
			var parameters = new DialogParameters();
			parameters.Add("Config", config);
			parameters.Add("Configs", configs);
			await DialogService.ShowAsync<DeleteTeamConfig>("Delete Config", parameters, options);
		}

        private async Task Save() {
			_processing = true;
			// Relies on the Configuration page having set its static _instance. Close is reached
			// only after both awaited calls return.
			await Website.Client.Pages.Pages.Configuration.Configuration._instance.UpdateConfig(true);
			await Website.Client.Pages.Pages.Configuration.Configuration._instance.UpdateState();
			MudDialog.Close(DialogResult.Ok(true));
		}

		private void Cancel() {
			// Dismisses without a result value; edits already written into config stay there.
			MudDialog.Cancel();
		}
	}
}
