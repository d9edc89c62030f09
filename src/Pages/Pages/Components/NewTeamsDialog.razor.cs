using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Website.Shared.Configuration;

namespace Website.Client.Pages.Pages.Components;

/// <summary>
/// Dialog that asks for a name and appends a new AntiTeamConfig to the caller's list. It is only
/// reachable by authorized users.
/// </summary>
[Authorize]
public class NewTeamsDialog : ComponentBase {
    /// <summary>
    /// Text of the name field. Each edit writes it through ValueChanged, and Create reads it.
    /// </summary>
    private string value;
    /// <summary>
    /// Set by Create before saving. The next render then disables the Create button, so a second
    /// click cannot add a duplicate entry.
    /// </summary>
    private bool                                                _processing;
    /// <summary>
    /// List owned by the caller. Create adds to it in place rather than returning a copy.
    /// </summary>
    [Parameter] public List<AntiTeamConfig>                     Configs { get; set; }
    /// <summary>
    /// Supplied by the dialog host. Create and Cancel use it to close the dialog with a result.
    /// </summary>
    [CascadingParameter] private MudDialogInstance              MudDialog { get; set; }

    /// <summary>
    /// Render tree written by hand. Sequence numbers must stay fixed per call site for diffing, but
    /// they need not be contiguous.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "Class", "mx-lg-auto");
        builder.AddAttribute(2, "Style", "min-width: 500px;");
        builder.AddAttribute(3, "DialogContent", (RenderFragment)(content => {
            content.OpenComponent<MudItem>(4);
            content.AddAttribute(5, "ChildContent", (RenderFragment)(item => {
                item.OpenComponent<MudTextField<string>>(6);
                item.AddAttribute(7,  "Class",     "pa-3");
                item.AddAttribute(8,  "Variant",   Variant.Outlined);
                item.AddAttribute(9,  "Color",     Color.Primary);
                item.AddAttribute(10, "Style",     "background-color: transparent;color: white");
                item.AddAttribute(11, "For",       (Expression<Func<string>>)(() => value));
                item.AddAttribute(12, "Immediate", true);
                item.AddAttribute(13, "Label",     "Filter Name");
                item.AddAttribute(14, "Value",     value);
                // With Immediate set, every keystroke updates value, so Create sees the current
                // text even if the field never lost focus.
                item.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, newValue => value = newValue));
                item.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(16, "DialogActions", (RenderFragment)(actions => {
            actions.OpenComponent<MudButton>(17);
            actions.AddAttribute(18, "OnClick",  EventCallback.Factory.Create<MouseEventArgs>(this, Create));
            actions.AddAttribute(19, "Variant",  Variant.Filled);
            actions.AddAttribute(20, "Color",    Color.Success);
            // Read at render time, so this only reflects _processing after a re-render.
            actions.AddAttribute(21, "Disabled", _processing);
            actions.AddAttribute(22, "ChildContent", (RenderFragment)(button => {
                button.OpenComponent<MudText>(23);
                button.AddAttribute(24, "ChildContent", (RenderFragment)(text => text.AddContent(25, "Create Filter")));
                button.CloseComponent();
            }));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(27);
            actions.AddAttribute(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(29, "Variant", Variant.Filled);
            actions.AddAttribute(30, "Color",   Color.Error);
            actions.AddAttribute(31, "ChildContent", (RenderFragment)(button => {
                button.OpenComponent<MudText>(32);
                button.AddAttribute(33, "ChildContent", (RenderFragment)(text => text.AddContent(34, "Cancel")));
                button.CloseComponent();
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Sets where the snackbar shows its messages, before Create can show the blank-name error.
    /// </summary>
    protected override async Task OnInitializedAsync() {
        Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
    }

    async Task Create() {
        
        // Both null and "" are rejected, but a name made only of spaces passes.
        if (string.IsNullOrEmpty(value)) {
            Snackbar.Add("Name cannot be blank!", Severity.Error);
            return;
        }

        _processing = true;
        var newConfig = new AntiTeamConfig() {
            Id           = Guid.NewGuid(),
            ConfigName   = value,
            AutoBanRules = new AutoBanRules(),
        };
        newConfig.AutoBanRules.Parameters = ConfigHelpers.GetTeamingAlerts();
        // The list is changed before the two calls below. That way, saving and refreshing state
        // already include the new entry.
        Configs.Add(newConfig);
        await Configuration.Configuration._instance.UpdateConfig(false);
        await Configuration.Configuration._instance.UpdateState();
        // Returns Ok(true) so the opener can tell a creation apart from Cancel.
        MudDialog.Close(DialogResult.Ok(true));
    }

    /// <summary>
    /// Closes with a canceled result and leaves Configs unchanged.
    /// </summary>
    void Cancel() => MudDialog.Cancel();

    [Inject] private ISnackbar   Snackbar   { get; set; }
    [Inject] private HttpClient  httpClient { get; set; }

}
