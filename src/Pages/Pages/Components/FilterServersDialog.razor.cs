/*
 * Renders a MudBlazor dialog with a multi-select list of servers, letting the user choose which
 * server IDs belong in the caller's GuidServers list. OnInitializedAsync seeds the selection from
 * GuidServers as strings, and the select keeps SelectedServers current through
 * SelectedValuesChanged. Save parses the chosen strings back to Guids and rewrites GuidServers in
 * place. It then awaits UpdateConfig and UpdateState on the static Configuration instance and
 * closes with an Ok result. Cancel closes without changing the list.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MudBlazor;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using System.Collections.Generic;
using Website.Client.Pages.Pages.Configuration;
using Website.Shared.Models;

namespace Website.Client.Pages.Pages.Components;

[Authorize]
public class FilterServersDialog : ComponentBase
{
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
    /// <summary>
    /// The caller's list of chosen server IDs. Save clears and refills this same instance, so the
    /// caller sees the result through its own reference.
    /// </summary>
    [Parameter] public List<Guid> GuidServers { get; set; }
    /// <summary>
    /// Every server offered as an option. Each option's value is its ServerID as a string, and its
    /// text is its Name.
    /// </summary>
    [Parameter] public List<ServerInfo> Servers { get; set; }
    
    [Inject] private ISnackbar Snackbar { get; set; }
    [Inject] private HttpClient httpClient { get; set; }
    
    /// <summary>
    /// Holds the IDs as strings because the select is typed on string. SelectedValuesChanged
    /// replaces it wholesale rather than editing it.
    /// </summary>
    private IEnumerable<string> SelectedServers { get; set; } = new HashSet<string>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "Class", "mx-lg-auto");
        builder.AddAttribute(2, "Style", "min-width: 500px;");
        builder.AddAttribute(3, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudSelect<string>>(4);
            content.AddAttribute(5, "MultiSelection", true);
            content.AddAttribute(6, "SelectAll", true);
            content.AddAttribute(7, "SelectAllText", "Select all servers");
            content.AddAttribute(8, "Label", "Servers");
            content.AddAttribute(9, "MultiSelectionTextFunc", new Func<List<string>, string>(GetMultiSelectionText));
            content.AddAttribute(10, "SelectedValues", SelectedServers);
            content.AddAttribute(11, "SelectedValuesChanged", EventCallback.Factory.Create<IEnumerable<string>>(this, newValues => SelectedServers = newValues));
            content.AddAttribute(12, "ChildContent", (RenderFragment)(options =>
            {
                foreach (var server in Servers)
                {
                    options.OpenComponent<MudSelectItem<string>>(13);
                    // Uses the same Guid.ToString form as OnInitializedAsync, so preselected IDs
                    // match these option values.
                    options.AddAttribute(14, "Value", server.ServerID.ToString());
                    options.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, server.Name)));
                    options.CloseComponent();
                }
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(17, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(18);
            actions.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            actions.AddAttribute(20, "Variant", Variant.Filled);
            actions.AddAttribute(21, "Color", Color.Success);
            actions.AddAttribute(22, "Disabled", _processing);
            actions.AddAttribute(23, "ChildContent", (RenderFragment)(button =>
            {
                button.OpenComponent<MudText>(24);
                button.AddAttribute(25, "ChildContent", (RenderFragment)(text => text.AddContent(26, "Save")));
                button.CloseComponent();
            }));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(27);
            actions.AddAttribute(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(29, "Variant", Variant.Filled);
            actions.AddAttribute(30, "Color", Color.Error);
            actions.AddAttribute(31, "ChildContent", (RenderFragment)(button =>
            {
                button.OpenComponent<MudText>(32);
                button.AddAttribute(33, "ChildContent", (RenderFragment)(text => text.AddContent(34, "Cancel")));
                button.CloseComponent();
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private async Task<IEnumerable<string>> GetColumns()
    {
        return GuidServers.Select(x => x.ToString());
    }

    /// <summary>
    /// One selection reads "1 server has been selected", and three read "3 servers have been
    /// selected". Any count not above 1 takes the singular wording.
    /// </summary>
    private string GetMultiSelectionText(List<string> selectedValues)
    {
        return $"{selectedValues.Count} server{(selectedValues.Count > 1 ? "s have" : " has")} been selected";
    }

    private bool _processing { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // ToList snapshots the ID strings. Without it, Save would clear GuidServers before it
        // enumerated the Select, so an unchanged selection would come out empty.
        SelectedServers = SelectedServers.Concat(GuidServers.Select(x => x.ToString()).ToList());
        Snackbar.Configuration.PositionClass = "mud-snackbar-location-top-center";
        // Requests a render so the select shows the seeded selection.
        StateHasChanged();
    }

    private async Task Save()
    {
        // Clearing first drops any deselected servers. Guid.Parse succeeds on every value because
        // each one came from a Guid's ToString.
        GuidServers.Clear();
        foreach (var serverId in SelectedServers)
            GuidServers.Add(Guid.Parse(serverId));

        // Same order as in the add dialog: UpdateConfig, then UpdateState, then close with
        // Ok(true).
        await Configuration.Configuration._instance.UpdateConfig();
        await Configuration.Configuration._instance.UpdateState();
        MudDialog.Close(DialogResult.Ok(true));
    }

    private void Cancel()
    {
        // Closes with a canceled result and leaves GuidServers untouched.
        MudDialog.Cancel();
    }
}
