/*
 * Builds a dialog where the user picks one of the active organization's reputable organizations,
 * sets the sharing switches, and attaches whitelist or blacklist rules for individual ban lists to
 * one new sharing agreement. OnInitializedAsync loads the active organization, its ban lists and
 * its reputable organizations over the injected HttpClient. The render methods bind the selects
 * and switches directly to the Organization, banList and Agreement fields. The rule buttons edit
 * Agreement.BanListOptions in place, and only Submit writes the Agreement into the bound
 * configuration model before closing, so Cancel leaves the model unchanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Website.Client.Services;
using Website.Shared.Models;
using Website.Shared.Models.Database;
using Configuration = Website.Shared.Configuration;

namespace Website.Client.Pages.Pages.Components;

[Authorize]
public class AddAgreementDialog : ComponentBase
{
    /// <summary>
    /// Supplied by the enclosing MudBlazor dialog host; Close and Cancel on it report the outcome
    /// to whoever opened the dialog.
    /// </summary>
    [CascadingParameter] MudDialogInstance MudDialog { get; set; }
    [Parameter] public Configuration.GaliumConfiguration model { get; set; }
    /// <summary>
    /// Any value passed in is replaced by the list fetched in OnInitializedAsync.
    /// </summary>
    [Parameter] public List<BasicOrganization> ReputableOrgs { get; set; }
    /// <summary>
    /// The currently selected target organization; it stays null until the user picks one, and
    /// Submit rejects that case.
    /// </summary>
    BasicOrganization Organization;
    /// <summary>
    /// The ban list the rule buttons act on; it starts as the first loaded list, or null when the
    /// organization has none.
    /// </summary>
    BanList banList;
    Organization ActiveOrg;
    List<BanList> banLists = new();

    protected override async Task OnInitializedAsync()
    {
        // Nothing else can be loaded without an active organization, so the user is redirected and
        // the rest of initialization is skipped, leaving banLists empty.
        ActiveOrg = await DataCoreDTO.GetCurrentOrg(httpClient, UserProvider.User);
        if (ActiveOrg == null)
        {
            Snackbar.Add("You must create or join an org to access that page!", Severity.Error);
            navMan.NavigateTo($"/personal/organizations", false);
            return;
        }
        banLists = await DataCoreDTO.GetBanLists(httpClient, ActiveOrg.id);
        // Both lookups are scoped by the active organization's id.
        ReputableOrgs = await DataCoreDTO.GetReputableOrgs(httpClient, ActiveOrg.id);
        banList = banLists.FirstOrDefault();
        // This changes the configuration of the injected snackbar service itself. It runs only
        // when an organization was found, so the redirect message above still uses the earlier
        // position.
        Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
    }

    /// <summary>
    /// The agreement being edited; it is attached to the model only when Submit succeeds.
    /// </summary>
    Configuration.SharingAgreement Agreement = new();

    async Task Submit()
    {
        if (Organization == null)
        {
            Snackbar.Add("You have not selected an organization.", Severity.Error);
            return;
        }
        // TryAdd keys agreements by the chosen organization's id, so a second agreement for an
        // organization already present is refused and the existing one is left untouched.
        if (!model.DataSharingConfig.SharingAgreements.TryAdd(Organization.id, Agreement))
        {
            Snackbar.Add("You already have an agreement with that organization.", Severity.Error);
            return;
        }
        // Ok(true) tells the caller that an agreement was added; the model has already been
        // changed at this point.
        MudDialog.Close(DialogResult.Ok(true));
    }

    void Cancel() => MudDialog.Cancel();

    async Task AddListRule(Configuration.Rule rule)
    {
        if (banList == null)
        {
            Snackbar.Add("You have not selected a ban list.", Severity.Error);
            return;
        }
        // Duplicates are judged by the pair of list ID and rule, so one list may hold both a
        // Whitelist and a Blacklist entry. With a Whitelist rule for list 7 present, adding
        // Blacklist for 7 succeeds, while adding Whitelist for 7 again is refused.
        if (Agreement.BanListOptions.Any(x => x.ID == banList.ID && x.Rule == rule))
        {
            Snackbar.Add("You already have an identical rule for that ban list.", Severity.Error);
            return;
        }
        // The list name is copied into the rule so the table can show it without looking the list
        // up again.
        Agreement.BanListOptions.Add(new()
        {
            ID = banList.ID,
            Name = banList.name,
            Rule = rule
        });
        Snackbar.Add("Rule has been added.", Severity.Success);
    }

    async Task RemoveListRule()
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
        // Removes every entry for the selected list, whichever rule it carries, so a list with
        // both a Whitelist and a Blacklist entry loses both.
        Agreement.BanListOptions.RemoveAll(x => x.ID == banList.ID);
        Snackbar.Add("Rule has been removed.", Severity.Success);
    }

    [Inject] private ClientUserProvider UserProvider { get; set; }
    [Inject] NavigationManager navMan { get; set; }
    [Inject] HttpClient httpClient { get; set; }

    [Inject] private IDialogService DialogService { get; set; }
    [Inject] ISnackbar Snackbar { get; set; }

    /// <summary>
    /// Passed to MudSelect as ToStringFunc so each option and the chosen value show the
    /// organization name; the BanList overload below does the same for the list select.
    /// </summary>
    private static string GetFilterName(BasicOrganization list) => list.name;
    Func<BasicOrganization, string> converter = new Func<BasicOrganization, string>(GetFilterName);

    private static string GetFilterName(BanList list) => list.name;
    Func<BanList, string> bconverter = new Func<BanList, string>(GetFilterName);

    /// <summary>
    /// Builds the markup by hand. Sequence numbers are fixed literals so Blazor's diffing can match
    /// frames between renders, and each nested fragment starts its own numbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "Class", "mx-lg-auto");
        builder.AddAttribute(2, "Style", "min-width: 500px;");
        // The content and actions are passed as render fragments, which MudDialog places in its
        // body and footer.
        builder.AddAttribute(3, "DialogContent", (RenderFragment)RenderDialogContent);
        builder.AddAttribute(4, "DialogActions", (RenderFragment)RenderDialogActions);
        builder.CloseComponent();
    }

    void RenderDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<BasicOrganization>>(0);
        builder.AddAttribute(1, "Class", "pa-3");
        builder.AddAttribute(2, "ToStringFunc", converter);
        builder.AddAttribute(3, "Label", "Select An Organization");
        builder.AddAttribute(4, "Variant", Variant.Filled);
        builder.AddAttribute(5, "AnchorOrigin", Origin.BottomCenter);
        builder.AddAttribute(6, "Value", Organization);
        // Creating the callback with this as receiver makes Blazor re-render the dialog after the
        // selection is stored.
        builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<BasicOrganization>(this, value => Organization = value));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var org in ReputableOrgs)
            {
                items.OpenComponent<MudSelectItem<BasicOrganization>>(0);
                items.AddAttribute(1, "Value", org);
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // Red switches cover sharing alerts, IPs and bans; green ones cover reasons, notes and the
        // whitelist-only option. Each setter writes straight into Agreement.
        AddSwitch(builder, 10, "Share cheating alerts", Color.Error, Agreement.ShareAlerts, value => Agreement.ShareAlerts = value);
        AddSwitch(builder, 11, "Share Ips", Color.Error, Agreement.ShareIps, value => Agreement.ShareIps = value);
        AddSwitch(builder, 12, "Share battlemetrics bans", Color.Error, Agreement.ShareBans, value => Agreement.ShareBans = value);
        AddSwitch(builder, 13, "Share ban reasons", Color.Success, Agreement.ShareReasons, value => Agreement.ShareReasons = value);
        AddSwitch(builder, 14, "Share ban notes", Color.Success, Agreement.ShareNotes, value => Agreement.ShareNotes = value);
        AddSwitch(builder, 15, "Only use whitelisted ban lists", Color.Success, Agreement.OnlyWhitelisted, value => Agreement.OnlyWhitelisted = value);

        builder.AddMarkupContent(20, "<h1 class=\"mt-5\">Blacklist/Whitelist Ban lists</h1>");

        builder.OpenComponent<MudCardContent>(21);
        builder.AddAttribute(22, "ChildContent", (RenderFragment)RenderBanListRules);
        builder.CloseComponent();
    }

    /// <summary>
    /// Wrapping each switch in a region gives its inner frames their own sequence space, so calling
    /// this helper several times with the same inner numbers 0 to 6 does not confuse diffing. The
    /// outer sequence must differ for each call.
    /// </summary>
    void AddSwitch(RenderTreeBuilder builder, int sequence, string label, Color color, bool value, Action<bool> setter)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSwitch<bool>>(0);
        builder.AddAttribute(1, "Class", "pa-3");
        builder.AddAttribute(2, "Style", "background-color: transparent;color: white");
        builder.AddAttribute(3, "Label", label);
        builder.AddAttribute(4, "Color", color);
        builder.AddAttribute(5, "Checked", value);
        // The callback runs the setter and then re-renders, so the Checked value read from
        // Agreement on the next render reflects the change.
        builder.AddAttribute(6, "CheckedChanged", EventCallback.Factory.Create<bool>(this, setter));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    void RenderBanListRules(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTable<Configuration.ShareRule>>(0);
        builder.AddAttribute(1, "Style", "border-bottom-color: white;overflow-x: auto;height: 250px");
        builder.AddAttribute(2, "Elevation", 5);
        // The table reads the same list that AddListRule and RemoveListRule modify, so changes
        // appear on the next render.
        builder.AddAttribute(3, "Items", Agreement.BanListOptions);
        builder.AddAttribute(4, "RowTemplate", (RenderFragment<Configuration.ShareRule>)(context => row =>
        {
            row.OpenComponent<MudTd>(0);
            row.AddAttribute(1, "DataLabel", "Nr");
            // The row number is the rule's 1-based position, found at render time; the third rule
            // in BanListOptions shows 3.
            row.AddAttribute(2, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, Agreement.BanListOptions.IndexOf(context) + 1)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(3);
            row.AddAttribute(4, "DataLabel", "Address");
            row.AddAttribute(5, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, context.Name)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(6);
            row.AddAttribute(7, "DataLabel", "Type");
            row.AddAttribute(8, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, context.Rule)));
            row.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudSelect<BanList>>(10);
        builder.AddAttribute(11, "Class", "pa-3");
        builder.AddAttribute(12, "ToStringFunc", bconverter);
        builder.AddAttribute(13, "Label", "Select A List");
        builder.AddAttribute(14, "Variant", Variant.Filled);
        builder.AddAttribute(15, "AnchorOrigin", Origin.BottomCenter);
        builder.AddAttribute(16, "Value", banList);
        // Changing the selection only changes which list the Whitelist, Blacklist and Remove
        // buttons act on; existing rules stay.
        builder.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<BanList>(this, value => banList = value));
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var list in banLists)
            {
                items.OpenComponent<MudSelectItem<BanList>>(0);
                items.AddAttribute(1, "Value", list);
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(20);
        // Both add buttons call the same method and differ only in the rule value they pass.
        builder.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddListRule(Configuration.Rule.Whitelist)));
        builder.AddAttribute(22, "Variant", Variant.Filled);
        builder.AddAttribute(23, "Color", Color.Success);
        builder.AddAttribute(24, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Whitelist")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(30);
        builder.AddAttribute(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddListRule(Configuration.Rule.Blacklist)));
        builder.AddAttribute(32, "Variant", Variant.Filled);
        builder.AddAttribute(33, "Color", Color.Success);
        builder.AddAttribute(34, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Blacklist")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(40);
        builder.AddAttribute(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveListRule));
        builder.AddAttribute(42, "Variant", Variant.Filled);
        builder.AddAttribute(43, "Color", Color.Error);
        builder.AddAttribute(44, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Remove")));
        builder.CloseComponent();
    }

    void RenderDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        // Cancel closes the dialog without touching the model, since the agreement is only written
        // in Submit.
        builder.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Cancel")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(3);
        builder.AddAttribute(4, "Color", Color.Success);
        builder.AddAttribute(5, "Variant", Variant.Filled);
        // When validation fails, Submit shows an error and keeps the dialog open instead of
        // closing it.
        builder.AddAttribute(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Add")));
        builder.CloseComponent();
    }
}
