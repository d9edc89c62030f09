/*
 * Renders a MudBlazor dialog that builds one Filter from three inputs (an And/Or statement, an
 * integer value and a filter type) and appends it to the caller's Filters list. BuildRenderTree
 * wires each input's ValueChanged callback to a private field: statement, value or filter. AddItem
 * reads those fields when the Add button is clicked. It checks the value, adds to the shared list
 * in place, then awaits UpdateConfig and UpdateState on the static Configuration instance before
 * closing the dialog with an Ok result. Cancel closes the dialog without touching the list.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using MudBlazor;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Website.Shared.Configuration;
using System.Collections.Generic;
using Website.Client.Pages.Pages.Configuration;
using Website.Shared.Models;

namespace Website.Client.Pages.Pages.Components;

[Authorize]
public class FilterAddDialog : ComponentBase
{
    /// <summary>
    /// Supplied by the enclosing dialog host. AddItem and Cancel close the dialog through it, so
    /// the component only works when it is opened as a dialog.
    /// </summary>
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

    /// <summary>
    /// Three preset rules, one for each RuleType. GetType would label them "ASN Blacklist", "IP
    /// Whitelist" and "Player Whitelist".
    /// </summary>
    public List<IPRule> IpRules = new()
    {
        new IPRule()
        {
            Address = "TEST",
            Rule = Rule.Blacklist,
            Type = RuleType.ASN
        },
        new IPRule()
        {
            Address = "TEST1",
            Rule = Rule.Whitelist,
            Type = RuleType.IP
        },
        new IPRule()
        {
            Address = "TEST2",
            Rule = Rule.Whitelist,
            Type = RuleType.Player
        },
    };

    [Inject] private ISnackbar Snackbar { get; set; }
    [Inject] private HttpClient httpClient { get; set; }
    private string currentInput = string.Empty;
    protected override async Task OnInitializedAsync()
    {
        // Changes the injected snackbar service's configuration, so this dialog's messages and any
        // later ones from the same service appear at top center.
        Snackbar.Configuration.PositionClass = "mud-snackbar-location-top-center";
    }
    
    /// <summary>
    /// The caller's own list. AddItem appends to it directly rather than returning the new Filter,
    /// so the caller sees the addition through its reference.
    /// </summary>
    [Parameter] public List<Filter> Filters { get; set; }

    /// <summary>
    /// Starts as Reports, so the value field is enabled and AddItem demands a positive value until
    /// another type is picked.
    /// </summary>
    private FilterType filter = FilterType.Reports;

    /// <summary>
    /// Read by the Add button's Disabled attribute. AddItem sets it before its awaits, so the
    /// re-render during those awaits disables the button.
    /// </summary>
    private bool _processing;

    /// <summary>
    /// Builds the markup by hand. Each sequence number is a fixed literal that the renderer's diff
    /// uses to match frames between renders, so new frames need numbers that are unused in this
    /// method and ascending in source order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "Class", "mx-lg-auto");
        builder.AddAttribute(2, "Style", "min-width: 500px;");
        builder.AddAttribute(3, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudGrid>(4);
            content.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(6);
                grid.AddAttribute(7, "xs", 6);
                grid.AddAttribute(8, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudSelect<FilterStatement>>(9);
                    item.AddAttribute(10, "Class", "pa-3");
                    // For points the select at the statement field for its metadata. Value plus
                    // ValueChanged form a manual two-way binding with that field.
                    item.AddAttribute(11, "For", (Expression<Func<FilterStatement>>)(() => statement));
                    item.AddAttribute(12, "Label", "Statement");
                    item.AddAttribute(13, "Variant", Variant.Filled);
                    item.AddAttribute(14, "AnchorOrigin", Origin.BottomCenter);
                    item.AddAttribute(15, "Value", statement);
                    item.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<FilterStatement>(this, newValue => statement = newValue));
                    item.AddAttribute(17, "ChildContent", (RenderFragment)(options =>
                    {
                        options.OpenComponent<MudSelectItem<FilterStatement>>(18);
                        options.AddAttribute(19, "Value", FilterStatement.And);
                        options.CloseComponent();
                        options.OpenComponent<MudSelectItem<FilterStatement>>(20);
                        options.AddAttribute(21, "Value", FilterStatement.Or);
                        options.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(22);
                grid.AddAttribute(23, "xs", 6);
                grid.AddAttribute(24, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudNumericField<int>>(25);
                    // Disabled for VPN, Country and PlayerName, the types that carry no numeric
                    // threshold. For example, choosing VPN greys out this field, and AddItem then
                    // skips its value check.
                    item.AddAttribute(26, "Disabled", filter == FilterType.VPN || filter == FilterType.Country || filter == FilterType.PlayerName);
                    item.AddAttribute(27, "Class", "pa-3");
                    item.AddAttribute(28, "Variant", Variant.Outlined);
                    item.AddAttribute(29, "Color", Color.Primary);
                    item.AddAttribute(30, "Style", "background-color: transparent;color: white");
                    item.AddAttribute(31, "For", (Expression<Func<int>>)(() => value));
                    // Immediate pushes each keystroke through ValueChanged instead of waiting for
                    // blur, so the value field is current when Add is clicked.
                    item.AddAttribute(32, "Immediate", true);
                    item.AddAttribute(33, "Label", "Filter Value");
                    item.AddAttribute(34, "Value", value);
                    item.AddAttribute(35, "ValueChanged", EventCallback.Factory.Create<int>(this, newValue => value = newValue));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            content.CloseComponent();

            content.OpenComponent<MudSelect<FilterType>>(36);
            content.AddAttribute(37, "Class", "pa-3");
            // converter maps each FilterType to its GetFilterName label, so the list shows "Above
            // x reports" instead of the bare enum name.
            content.AddAttribute(38, "ToStringFunc", converter);
            content.AddAttribute(39, "Label", "Select A Filter");
            content.AddAttribute(40, "Variant", Variant.Filled);
            content.AddAttribute(41, "AnchorOrigin", Origin.BottomCenter);
            content.AddAttribute(42, "Value", filter);
            content.AddAttribute(43, "ValueChanged", EventCallback.Factory.Create<FilterType>(this, newValue => filter = newValue));
            content.AddAttribute(44, "ChildContent", (RenderFragment)(options =>
            {
                // Only these nine types are offered. PlayerName has a label in GetFilterName and a
                // case in the Disabled check, but it cannot be picked here.
                var filterTypes = new[]
                {
                    FilterType.VPN,
                    FilterType.AutoBanWeight,
                    FilterType.BanmuteHours,
                    FilterType.Reports,
                    FilterType.KDR,
                    FilterType.Country,
                    FilterType.RecentTime,
                    FilterType.Kills,
                    FilterType.HeadshotPercentage
                };
                foreach (var filterType in filterTypes)
                {
                    // Every item reuses sequence 45. That is expected inside a loop, because each
                    // frame comes from the same source position.
                    options.OpenComponent<MudSelectItem<FilterType>>(45);
                    options.AddAttribute(46, "Value", filterType);
                    options.CloseComponent();
                }
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(47, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(48);
            actions.AddAttribute(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddItem));
            actions.AddAttribute(50, "Variant", Variant.Filled);
            actions.AddAttribute(51, "Color", Color.Success);
            actions.AddAttribute(52, "Disabled", _processing);
            actions.AddAttribute(53, "ChildContent", (RenderFragment)(button =>
            {
                button.OpenComponent<MudText>(54);
                button.AddAttribute(55, "ChildContent", (RenderFragment)(text => text.AddContent(56, "Add Filter")));
                button.CloseComponent();
            }));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(57);
            actions.AddAttribute(58, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(59, "Variant", Variant.Filled);
            actions.AddAttribute(60, "Color", Color.Error);
            actions.AddAttribute(61, "ChildContent", (RenderFragment)(button =>
            {
                button.OpenComponent<MudText>(62);
                button.AddAttribute(63, "ChildContent", (RenderFragment)(text => text.AddContent(64, "Cancel")));
                button.CloseComponent();
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Maps a rule and a rule type to a label. Blacklist with Player gives "Player Blacklist", and
    /// Blacklist with IP gives "IP Blacklist". Any other type falls through to the ASN label. The
    /// Whitelist branch mirrors this, so (Whitelist, ASN) yields "ASN Whitelist".
    /// </summary>
    private string GetType(Rule rule, RuleType type)
    {
        if (rule == Rule.Blacklist)
        {
            switch (type)
            {
                case RuleType.Player:
                    return "Player Blacklist";
                case RuleType.IP:
                    return "IP Blacklist";
            }
            return "ASN Blacklist";
        }

        switch (type)
        {
            case RuleType.Player:
                return "Player Whitelist";
            case RuleType.IP:
                return "IP Whitelist";
        }
        return "ASN Whitelist";
    }
    
    /// <summary>
    /// Rejects a zero or negative value unless the type is VPN or Country. For example, Reports
    /// with value 0 shows an error and leaves Filters unchanged, while KDR with 3 passes.
    /// </summary>
    private async Task AddItem()
    {
        if (filter is not FilterType.VPN &&
            filter is not FilterType.Country &&
            value <= 0)
        {
            Snackbar.Add("You need to input a filter value for that option!", Severity.Error);
            return;
        }
        
        _processing = true;
        // Adds to the shared list before the configuration calls, so UpdateConfig and UpdateState
        // see the new entry. The success snackbar appears before those awaits complete.
        Filters.Add(new Filter()
        {
            Value = value,
            Type = filter,
            Statement = statement
        });
        
        Snackbar.Add("Filter has been added!", Severity.Success);
        // UpdateConfig finishes before UpdateState starts. Closing with Ok(true) lets the opener
        // tell this outcome apart from Cancel.
        await Configuration.Configuration._instance.UpdateConfig();
        await Configuration.Configuration._instance.UpdateState();
        MudDialog.Close(DialogResult.Ok(true));
    }

    private void Cancel()
    {
        // Closes with a canceled result and leaves Filters exactly as it was.
        MudDialog.Cancel();
    }

    
    /// <summary>
    /// Backing field for the numeric input. Its default of 0 is what AddItem treats as missing for
    /// types that need a number.
    /// </summary>
    private int value;
    private FilterStatement statement;
    private Func<FilterType, string> converter = GetFilterName;

    /// <summary>
    /// Returns the display label for each type. Any value not listed, such as a newly added enum
    /// member, gets the fallback string, so a new FilterType needs its own case here.
    /// </summary>
    static string GetFilterName(FilterType filterType)
    {
        switch (filterType)
        {
            case FilterType.VPN:
                return "Using proxy";
            case FilterType.AutoBanWeight:
                return "Above x auto-ban weight";
            case FilterType.BanmuteHours:
                return "Below x BM Hours";
            case FilterType.Reports:
                return "Above x reports";
            case FilterType.KDR:
                return "Above x KDR";
            case FilterType.Country:
                return "Blacklisted country";
            case FilterType.RecentTime:
                return "Within x hours";
            case FilterType.PlayerName:
                return "Player name match";
            case FilterType.Kills:
                return "Above x kills";
            case FilterType.HeadshotPercentage:
                return "Above x headshot percentage";
            default:
                return "Error, contact Robin";
        }
    }

    /// <summary>
    /// Returns every ItemList.RawData entry for a null or empty term. Otherwise it returns the
    /// entries whose Name contains the term, ignoring case, so "abc" matches "xABCx". Nothing is
    /// awaited, so the task completes synchronously.
    /// </summary>
    private async Task<IEnumerable<ItemMetadata>> Search1(string value)
    {
        if (string.IsNullOrEmpty(value))
            return ItemList.RawData;
        return ItemList.RawData.Where(x => x.Name.Contains(value, StringComparison.InvariantCultureIgnoreCase));
    }
}
