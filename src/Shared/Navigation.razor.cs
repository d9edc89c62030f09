/*
 * Builds a three-level menu bar from the flat NavItem list loaded through the navigation store.
 * Items with no parent form the strip, their children become NavigationGroup headers in a
 * drop-down panel, and the grandchildren become each group's links. OnInitializedAsync fills the
 * fields through SetupNavItems, and until then BuildRenderTree shows only a placeholder strip. The
 * menuVisibility flags, keyed by top-level Id, decide which panel is expanded. A strip click sets
 * one flag, clicks on a panel or the blocker clear them all, and the re-render after each handler
 * picks up the change.
 */
using System.Timers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Website.Client.Services;
using Website.Shared;

namespace Website.Client.Shared;

public class Navigation : ComponentBase
{
    [Inject]
    NavigationStore navStore { get; set; } = default!;

    [Inject]
    IJSRuntime js { get; set; } = default!;

    [Inject]
    Settings settings { get; set; } = default!;

    [Inject]
    SessionData sessionData { get; set; } = default!;

    [Inject]
    NavigationManager nav { get; set; }

    /// <summary>
    /// Stays null until loading ends. BuildRenderTree checks only this field and then uses the
    /// other three with null-forgiving operators. That works because SetupNavItems runs in the same
    /// continuation, with no await before it.
    /// </summary>
    List<NavItem>? navItems = null;
    IEnumerable<NavItem>? menuStripsItems;
    /// <summary>
    /// Maps each top-level Id to a deferred query over its direct children, so the filter and sort
    /// run again every time the panel is rendered.
    /// </summary>
    Dictionary<long, IEnumerable<NavItem>>? allMenuItems;
    /// <summary>
    /// Holds one flag per top-level Id. Each panel reads its flag by key during rendering, so every
    /// strip item needs an entry here.
    /// </summary>
    Dictionary<long, MenuVisibility>? menuVisibility;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (navItems != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "nav-menu-strip");
            builder.AddAttribute(2, "id", "menu-strip");
            builder.AddAttribute(3, "b-xlaossl68w");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "menu");
            builder.AddAttribute(6, "style", "grid-column: 2");
            builder.AddAttribute(7, "b-xlaossl68w");
            // Adds one link per top-level item, in SortOrder then Text order. The lambda captures
            // ni, which is a fresh variable in each foreach iteration, so each link opens its own
            // menu.
            foreach (var ni in menuStripsItems!)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "nav-menu-strip-item");
                builder.AddAttribute(10, "b-xlaossl68w");
                builder.OpenElement(11, "a");
                builder.AddAttribute(12, "class", "nav-menu-strip-item-link");
                builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => NavMenuStripClicked(ni)));
                builder.AddAttribute(14, "b-xlaossl68w");
                builder.AddContent(15, ni.Text);
                builder.CloseElement();
                builder.AddMarkupContent(16, "\r\n                    ");
                builder.OpenComponent<Icon>(17);
                builder.AddAttribute(18, "Name", Icons.ArrowDown20);
                builder.AddAttribute(19, "Label", ni.Text);
                builder.AddAttribute(20, "Fill", "var(--dark-grey)");
                builder.AddAttribute(21, "Width", "20px");
                builder.AddAttribute(22, "Height", "20px");
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            if (allMenuItems != null)
            {
                foreach (var c in menuStripsItems)
                {
                    builder.OpenElement(23, "div");
                    // A panel is rendered for every top-level item on every render and only
                    // switches between the expanded and collapsed classes. Opening a menu
                    // therefore changes a class rather than adding markup.
                    builder.AddAttribute(24, "class", "nav-menu " + (menuVisibility![c.Id].Visible ? "nav-menu-expanded" : "nav-menu-collapsed"));
                    // Clicks inside the panel, including those on group links, bubble up to this
                    // handler and close every menu.
                    builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideAllMenus));
                    builder.AddAttribute(26, "b-xlaossl68w");
                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "nav-menu-inner-container");
                    builder.AddAttribute(29, "b-xlaossl68w");
                    foreach (var ni in allMenuItems[c.Id])
                    {
                        // Picks the third level: items whose parent is this group header, ordered
                        // like the strip. For example, SortOrder 2 'Blog' and SortOrder 2 'About'
                        // render as About, then Blog.
                        var groupItems = navItems
                            .Where(i => i.ParentId == ni.Id)
                            .OrderBy(i => i.SortOrder)
                            .ThenBy(i => i.Text);

                        builder.OpenComponent<NavigationGroup>(30);
                        builder.AddAttribute(31, "Header", ni);
                        builder.AddAttribute(32, "NavItems", groupItems);
                        builder.AddAttribute(33, "NavMenuItemClicked", EventCallback.Factory.Create<NavItem>(this, NavItemClick));
                        builder.AddAttribute(34, "IsSmall", false);
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // The full-screen blocker exists only while some menu is open, and clicking it
                // closes them all.
                if (menuVisibility!.Values.Any(i => i.Visible))
                {
                    builder.OpenElement(35, "div");
                    builder.AddAttribute(36, "class", "nav-menu-blocker " + (menuVisibility.Values.Any(i => i.Visible) ? "nav-menu-blocker-expanded" : "nav-menu-blocker-collapsed"));
                    builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideAllMenus));
                    builder.AddAttribute(38, "b-xlaossl68w");
                    builder.CloseElement();
                }
            }
        }
        else
        {
            builder.AddMarkupContent(39, "<div class=\"nav-menu-strip\" b-xlaossl68w><div style=\"flex-grow: 1\" b-xlaossl68w></div>\r\n        <span b-xlaossl68w>...</span>\r\n        <div style=\"flex-grow: 1\" b-xlaossl68w></div></div>");
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // SetupNavItems takes the store's NavItems list after GetData completes, replacing the
        // value just assigned here.
        navItems = await navStore.GetData();
        SetupNavItems(navStore.NavItems);
    }

    private void SetupNavItems(List<NavItem> navItems)
    {
        this.navItems = navItems;
        // Items without a ParentId form the strip. Ties on SortOrder fall back to Text, so
        // SortOrder 1 'News' comes before SortOrder 1 'Shop'.
        menuStripsItems = navItems
            .Where(i => !i.ParentId.HasValue)
            .OrderBy(i => i.SortOrder)
            .ThenBy(i => i.Text);

        allMenuItems = new Dictionary<long, IEnumerable<NavItem>>();
        menuVisibility = new Dictionary<long, MenuVisibility>();

        foreach (var msi in menuStripsItems)
        {
            // The stored value is the LINQ query itself, not a list, so it reflects navItems as it
            // is at render time.
            allMenuItems.Add(msi.Id, navItems
                .Where(i => i.ParentId == msi.Id)
                .OrderBy(i => i.SortOrder)
                .ThenBy(i => i.Text)
            );

            // Dictionary.Add throws if two top-level items share an Id. Every menu starts
            // collapsed.
            menuVisibility.Add(msi.Id, new MenuVisibility { Id = msi.Id, Visible = false });
        }
    }

    protected void NavMenuStripClicked(NavItem ni)
    {
        // Clearing every flag first keeps at most one menu open, and clicking an already open item
        // leaves it open.
        HideAllMenus();
        menuVisibility[ni.Id].Visible = true;
        sessionData.FireMainMenuOpened(this);
    }

   

    protected void NavItemClick(NavItem ni)
    {
        // Items with no Url do nothing. Otherwise the flag with the item's Id, if there is one, is
        // cleared before navigating.
        if (!String.IsNullOrEmpty(ni.Url))
        {
            if (menuVisibility!.TryGetValue(ni.Id, out var visibility))
                visibility.Visible = false;
            nav.NavigateTo(ni.Url);
        }
    }




    /// <summary>
    /// Requires SetupNavItems to have run. As an event handler, it relies on the component
    /// re-rendering after the event to apply the cleared flags.
    /// </summary>
    protected void HideAllMenus()
    {
        foreach (var x in menuVisibility!)
            x.Value.Visible = false;
    }

    class MenuVisibility
    {
        public long Id { get; set; }
        public bool Visible { get; set; }
    }
}
