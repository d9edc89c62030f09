/*
 * A dialog component, built by hand with a RenderTreeBuilder instead of Razor markup, lets the
 * user choose a filter type and type a filter value, then adds a new Filter to the Filters list
 * supplied by the parent. The fields value, filter and _processing are read while rendering and
 * changed by the event callbacks, so each change re-renders the dialog. AddItem validates the
 * input, appends the filter, awaits the configuration update and then the state update on the
 * shared Configuration instance, shows a snackbar and closes the dialog. Clear resets the inputs
 * to their defaults.
 */
#pragma warning disable CS1591
using System.Linq.Expressions;
using System.Net.Http;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

using Website.Shared.Configuration;
using Website.Shared.Models;

namespace Website.Client.Pages.Pages.Components;

[Authorize]
public class ReportAddDialog : ComponentBase
{
    /// <summary>
    /// Holds the text field's contents through the Value/ValueChanged pair below; it is null at
    /// start and after Clear.
    /// </summary>
    private string value;
    private ItemMetadata _value;
    private bool _processing;
    /// <summary>
    /// Reports is the starting choice, and Clear restores it.
    /// </summary>
    private FilterType filter = FilterType.Reports;
    /// <summary>
    /// Given to the select as ToStringFunc so that it shows readable labels instead of enum member
    /// names.
    /// </summary>
    private Func<FilterType, string> converter = GetFilterName;

    [Parameter]
    public List<StashItem> StashItems { get; set; }
    /// <summary>
    /// AddItem appends to this list in place, so the parent that passed it sees the new entry.
    /// </summary>
    [Parameter]
    public List<Filter> Filters { get; set; }
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
    [Inject] private ISnackbar Snackbar { get; set; }
    [Inject] private HttpClient httpClient { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer's diff can match frames between renders.
    /// AddSelectItem uses two numbers per call, which is why its calls step by two (15, 17 and 49
    /// to 57).
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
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
                    item.AddAttribute(11, "Label", "Statement");
                    item.AddAttribute(12, "Variant", Variant.Filled);
                    item.AddAttribute(13, "AnchorOrigin", Origin.BottomCenter);
                    item.AddAttribute(14, "ChildContent", (RenderFragment)(select =>
                    {
                        AddSelectItem(select, 15, FilterStatement.And);
                        AddSelectItem(select, 17, FilterStatement.Or);
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(20);
                grid.AddAttribute(21, "xs", 6);
                grid.AddAttribute(22, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(23);
                    // Proxy filters take no value, so the field is locked for them, matching
                    // AddItem, which skips the empty-value check only for Proxy.
                    item.AddAttribute(24, "Disabled", filter == FilterType.Proxy);
                    item.AddAttribute(25, "Class", "pa-3");
                    item.AddAttribute(26, "Variant", Variant.Outlined);
                    item.AddAttribute(27, "Color", Color.Primary);
                    item.AddAttribute(28, "Style", "background-color: transparent;color: white");
                    item.AddAttribute(29, "For", (Expression<Func<string>>)(() => value));
                    // Immediate makes ValueChanged fire on each keystroke rather than on blur, so
                    // value is current when Add Filter is clicked.
                    item.AddAttribute(30, "Immediate", true);
                    item.AddAttribute(31, "Label", "Filter Value");
                    item.AddAttribute(32, "Value", value);
                    // Creating the callback with this as receiver makes the component re-render
                    // after value is updated.
                    item.AddAttribute(33, "ValueChanged", EventCallback.Factory.Create<string>(this, newValue => { value = newValue; }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            content.CloseComponent();

            content.OpenComponent<MudSelect<FilterType>>(40);
            content.AddAttribute(41, "Class", "pa-3");
            content.AddAttribute(42, "ToStringFunc", converter);
            content.AddAttribute(43, "Label", "Select A Filter");
            content.AddAttribute(44, "Variant", Variant.Filled);
            content.AddAttribute(45, "AnchorOrigin", Origin.BottomCenter);
            content.AddAttribute(46, "Value", filter);
            // Changing the filter re-renders the dialog, which enables or disables the value field
            // above.
            content.AddAttribute(47, "ValueChanged", EventCallback.Factory.Create<FilterType>(this, newFilter => { filter = newFilter; }));
            content.AddAttribute(48, "ChildContent", (RenderFragment)(select =>
            {
                AddSelectItem(select, 49, FilterType.Proxy);
                AddSelectItem(select, 51, FilterType.Weight);
                AddSelectItem(select, 53, FilterType.BmHours);
                AddSelectItem(select, 55, FilterType.Reports);
                AddSelectItem(select, 57, FilterType.DateCreated);
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(60, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(61);
            actions.AddAttribute(62, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddItem));
            actions.AddAttribute(63, "Variant", Variant.Filled);
            actions.AddAttribute(64, "Color", Color.Success);
            // The button stays disabled once AddItem sets _processing, which blocks further clicks
            // while the awaits run.
            actions.AddAttribute(65, "Disabled", _processing);
            actions.AddAttribute(66, "ChildContent", (RenderFragment)(button =>
            {
                button.OpenComponent<MudText>(67);
                button.AddAttribute(68, "ChildContent", (RenderFragment)(text => text.AddContent(69, "Add Filter")));
                button.CloseComponent();
            }));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(70);
            actions.AddAttribute(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Clear));
            actions.AddAttribute(72, "Variant", Variant.Filled);
            actions.AddAttribute(73, "Color", Color.Error);
            actions.AddAttribute(74, "ChildContent", (RenderFragment)(button =>
            {
                button.OpenComponent<MudText>(75);
                button.AddAttribute(76, "ChildContent", (RenderFragment)(text => text.AddContent(77, "Clear")));
                button.CloseComponent();
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence for the item and sequence + 1 for its Value attribute, so callers must leave a
    /// gap of two between calls.
    /// </summary>
    private static void AddSelectItem<T>(RenderTreeBuilder builder, int sequence, T itemValue)
    {
        builder.OpenComponent<MudSelectItem<T>>(sequence);
        builder.AddAttribute(sequence + 1, "Value", itemValue);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Sets the position on the injected snackbar service's configuration, so it applies to
        // that service's later messages too.
        Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
    }

    /// <summary>
    /// Example: with Weight chosen and an empty value, only an error snackbar appears and nothing
    /// is added. With Proxy chosen and value null, a Filter with a null Value is added.
    /// </summary>
    private async Task AddItem()
    {
        if (filter != FilterType.Proxy && string.IsNullOrEmpty(value))
        {
            Snackbar.Add("You need to input a filter value for that option!", Severity.Error);
            return;
        }

        _processing = true;
        // The filter goes into the list before the configuration is updated. If an update throws,
        // the filter stays in the list, but the success message and the close are skipped.
        Filters.Add(new Filter { Value = value, Type = filter });
        // UpdateConfig is awaited before UpdateState, and both finish before the user is told the
        // filter was added.
        await Configuration.Configuration._instance.UpdateConfig(false);
        await Configuration.Configuration._instance.UpdateState();
        Snackbar.Add("Filter has been added!", Severity.Success);
       // DialogResult.Ok(true) reports success to whoever opened the dialog.
       MudDialog.Close(DialogResult.Ok(true));
    }

    private void Clear()
    {
        // Resets both value fields and restores the default filter type, then re-renders so the
        // inputs show the cleared state.
        _value = null;
        value = null;
        filter = FilterType.Reports;
        StateHasChanged();
    }

    /// <summary>
    /// The x in each label stands for the value entered in the text field. Any enum value not
    /// listed falls through to the error label.
    /// </summary>
    private static string GetFilterName(FilterType filterType) => filterType switch
    {
        FilterType.Proxy => "Using Proxy",
        FilterType.Weight => "Above x Auto-Ban Weight",
        FilterType.BmHours => "Below x BM Hours",
        FilterType.Reports => "Above x reports",
        FilterType.DateCreated => "Within x hours",
        _ => "Error, contact jdoe"
    };

    /// <summary>
    /// A null or empty query returns all of ItemList.RawData. Otherwise names are matched by
    /// case-insensitive substring, so "rif" matches "Rifle". Where is lazy, so the filter runs only
    /// when the result is enumerated.
    /// </summary>
    private async Task<IEnumerable<ItemMetadata>> Search1(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return ItemList.RawData;
        }

        return ItemList.RawData.Where(x => x.Name.Contains(value, StringComparison.InvariantCultureIgnoreCase));
    }
}
