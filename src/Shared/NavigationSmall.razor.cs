/*
 * Renders the same NavItem hierarchy as stacked panels, controlled by the Show parameter and the
 * selectedMainItem field. With Show true and nothing selected, the main panel lists the top-level
 * items. Selecting one swaps to that item's panel, which holds a NavigationGroup with IsSmall true
 * for each child, with that child's children as links. Headers, the panel background and the
 * blocker clear the selection, and a link click or blocker click also raises RequestClose so the
 * parent can hide the menu. While data is loading and Show is true, a Loader is shown instead.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Website.Client.Services;
using Website.Shared;

namespace Website.Client.Shared;

public class NavigationSmall : ComponentBase
{
    [Parameter]
    public bool Show { get; set; }

    [Parameter]
    public EventCallback RequestClose { get; set; }

    [Inject]
    NavigationStore navStore { get; set; } = default!;

    [Inject]
    Settings settings { get; set; } = default!;

    [Inject]
    SessionData sessionData { get; set; } = default!;

    [Inject]
    NavigationManager nav { get; set; }

    /// <summary>
    /// Null until OnInitializedAsync completes. SetupNavItems fills menuStripsItems in the same
    /// continuation, so the null-forgiving uses in BuildRenderTree run only after both fields are
    /// set.
    /// </summary>
    List<NavItem>? navItems = null;
    IEnumerable<NavItem>? menuStripsItems;
    /// <summary>
    /// The top-level item whose panel is open. Null means the main list is shown instead.
    /// </summary>
    NavItem? selectedMainItem;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (navItems != null)
        {
            builder.OpenElement(0, "div");
            // The main list is visible only while Show is true and no item is selected.
            builder.AddAttribute(1, "class", "nav-small-main " + (Show && selectedMainItem == null ? "nav-small-main-visible" : "nav-small-main-hidden"));
            builder.AddAttribute(2, "id", "menu-spacer-small");
            builder.AddAttribute(3, "b-ks2wunm6ip");
            foreach (var ni in menuStripsItems!)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "nav-small-main-item");
                builder.AddAttribute(6, "b-ks2wunm6ip");
                builder.OpenElement(7, "a");
                // Selecting an item triggers a re-render, which hides the main list and reveals
                // that item's panel below.
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => MainItemClicked(ni)));
                builder.AddAttribute(9, "b-ks2wunm6ip");
                builder.AddContent(10, ni.Text);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Every top-level item gets a panel on each render, and only the one equal to
            // selectedMainItem gets the visible class.
            foreach (var mi in menuStripsItems)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "nav-small-main " + (selectedMainItem != null && selectedMainItem == mi ? "nav-small-main-visible" : "nav-small-main-hidden"));
                // Clicks anywhere in the panel, including on its header and group links, bubble up
                // here and clear the selection.
                builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => Close()));
                builder.AddAttribute(14, "b-ks2wunm6ip");
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "nav-small-main-item-expanded");
                // The header row with the close mark passes selectedMainItem, which is set
                // whenever this panel is the visible one.
                builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => NavItemHeaderClicked(selectedMainItem!)));
                builder.AddAttribute(18, "b-ks2wunm6ip");
                builder.OpenElement(19, "a");
                builder.AddAttribute(20, "b-ks2wunm6ip");
                builder.AddContent(21, mi.Text);
                builder.CloseElement();
                builder.AddMarkupContent(22, "\r\n                ");
                builder.AddMarkupContent(23, "<span b-ks2wunm6ip>×</span>");
                builder.CloseElement();
                builder.AddMarkupContent(24, "\r\n            ");
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "nav-small-main-expanded");
                builder.AddAttribute(27, "b-ks2wunm6ip");
                // Children are taken in list order without sorting, unlike the top-level items and
                // the group links, which are ordered by SortOrder.
                foreach (var ni in navItems.Where(i => i.ParentId == mi.Id))
                {
                    var groupItems = navItems
                        .Where(i => i.ParentId == ni.Id)
                        .OrderBy(i => i.SortOrder);

                    builder.OpenComponent<NavigationGroup>(28);
                    builder.AddAttribute(29, "Header", ni);
                    builder.AddAttribute(30, "NavItems", groupItems);
                    builder.AddAttribute(31, "NavMenuItemClicked", EventCallback.Factory.Create<NavItem>(this, NavItemClicked));
                    builder.AddAttribute(32, "IsSmall", true);
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else if (Show)
        {
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "nav-small-main");
            builder.AddAttribute(35, "b-ks2wunm6ip");
            builder.OpenComponent<Loader>(36);
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (Show)
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "nav-small-blocker");
            // Clears the selection so the next opening starts at the main list, then asks the
            // parent to close.
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) =>
            {
                Close();
                RequestClose.InvokeAsync();
            }));
            builder.AddAttribute(40, "b-ks2wunm6ip");
            builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        navItems = await navStore.GetData();
        SetupNavItems(navStore.NavItems);
    }

    private void SetupNavItems(List<NavItem> navItems)
    {
        this.navItems = navItems;
        // Top-level items are sorted by SortOrder only. Because OrderBy is stable, ties keep their
        // list order.
        menuStripsItems = navItems
            .Where(i => !i.ParentId.HasValue)
            .OrderBy(i => i.SortOrder);
    }

    private void MainItemClicked(NavItem ni)
    {
        selectedMainItem = ni;
    }

    private void NavItemClicked(NavItem ni)
    {
        selectedMainItem = null;
        // Clears the selection and raises RequestClose. The same click also bubbles up to Close on
        // the panel.
        RequestClose.InvokeAsync(this);
    }

    private void NavItemHeaderClicked(NavItem ni)
    {
        selectedMainItem = null;
    }

    private void Close()
    {
        selectedMainItem = null;
    }
}
