/*
 * Builds the app's main layout in C# by writing the render tree directly instead of Razor markup.
 * It first renders the theme, dialog, snackbar and popover providers, then a layout with an app
 * bar, a navigation drawer and a main area that hosts the routed page's Body. The app bar holds an
 * organization picker. Once the picker closes, the selection is stored on the current user, sent
 * to the server, and the current URL is fully reloaded. Drawer visibility and the selected
 * organization are instance fields read at each render, and a static Instance field exposes the
 * last initialized layout so holders of it can ask for a re-render.
 */
using System.Net.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Website.Client.Pages;
using Website.Shared.Models;
using Color = MudBlazor.Color;

namespace Website.Client.Shared;

[Authorize]
public class MainLayout:LayoutComponentBase
{
    [Inject]
    private NavigationManager navMan { get; set; }
    
    [Inject]
    private HttpClient httpClient { get; set; }
    
    [Inject]
    private Services.ClientUserProvider UserProvider { get; set; }

    /// <summary>
    /// Supplies the select's display text for each organization; the null-conditional makes a null
    /// item show as null text rather than throw.
    /// </summary>
    Func<Organization,string> converter = p=>p?.name;
    #region DialogHandling


    /// <summary>
    /// Called by both menu buttons, the one in the app bar and the one in the main toolbar, so
    /// either flips the same drawer state.
    /// </summary>
    private void DrawerToggle()
    {
        _drawerOpen = !_drawerOpen;
    }

    /// <summary>
    /// Assigned in OnInitializedAsync and never cleared, so it points at the most recently
    /// initialized layout.
    /// </summary>
    public static MainLayout Instance;
    #endregion
    #region Variables
    bool DarkModeToggle=true;
    /// <summary>
    /// Starts true so the drawer is open on first render.
    /// </summary>
    bool _drawerOpen = true;
    string logo = @"<svg id=""Layer_2"" data-name=""Layer 2"" xmlns=""http://www.w3.org/2000/svg"" viewBox=""0 0 365 349""><title>logo2</title><path d=""M359,226,323.28,361.41C310,411.73,348,461,400,461h0l35.37-136.27c13-50-24.74-98.73-76.37-98.73Z"" transform=""translate(-96 -112)""/><path d=""M240,205H368a93,93,0,0,0,93-93H199.41a39.29,39.29,0,0,0-38,29.44L96,394H293l24-95H216Z"" transform=""translate(-96 -112)""/></svg>";
    /// <summary>
    /// Starts as an empty Organization rather than null, so the first render can read selected.icon
    /// and selected.id without a null check.
    /// </summary>
    public Organization selected = new Organization();
    /// <summary>
    /// The select renders one item per entry at every render, so an empty list shows no options.
    /// </summary>
    public List<Organization> organizations = new();
    private string test="None Selected";
    private static MudTheme _currentTheme=new MudTheme();
    /// <summary>
    /// Static, so every layout instance shares the same breadcrumb list.
    /// </summary>
    public static List<BreadcrumbItem> _items = new List<BreadcrumbItem>
    {
        new BreadcrumbItem("Personal", "#", disabled: false),
        new BreadcrumbItem("Dashboard", "#", disabled: false),
    };
    #endregion

    #region Layout

    /// <summary>
    /// Raw SVG path markup passed as the Icon value of both menu buttons.
    /// </summary>
    private const string MenuIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M3 18h18v-2H3v2zm0-5h18v-2H3v2zm0-7v2h18V6H3z\"/>";

    /// <summary>
    /// The integer literals are sequence numbers that Blazor uses to match frames between renders,
    /// so each must stay constant for its position in the code.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudThemeProvider>(0);
        builder.AddAttribute(1, "Theme", GTheme.GaliumTheme);
        builder.CloseComponent();

        builder.OpenComponent<MudDialogProvider>(3);
        builder.CloseComponent();

        builder.OpenComponent<MudSnackbarProvider>(5);
        builder.CloseComponent();

        builder.OpenComponent<MudPopoverProvider>(6);
        builder.CloseComponent();

        builder.OpenComponent<MudLayout>(7);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(layout =>
        {
            layout.OpenComponent<MudAppBar>(9);
            layout.AddAttribute(10, "Elevation", 4);
            layout.AddAttribute(11, "ChildContent", (RenderFragment)BuildAppBar);
            layout.CloseComponent();

            // Open is passed in and OpenChanged writes back to _drawerOpen, so a close started by
            // the drawer itself stays in step with DrawerToggle.
            layout.OpenComponent<MudDrawer>(70);
            layout.AddAttribute(71, "Elevation", 25);
            layout.AddAttribute(72, "ClipMode", DrawerClipMode.Always);
            layout.AddAttribute(73, "Open", _drawerOpen);
            layout.AddAttribute(74, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => _drawerOpen = value));
            layout.AddAttribute(75, "ChildContent", (RenderFragment)(drawer =>
            {
                drawer.OpenComponent<NavMenu>(76);
                drawer.CloseComponent();
            }));
            layout.CloseComponent();

            layout.OpenComponent<MudMainContent>(78);
            layout.AddAttribute(79, "ChildContent", (RenderFragment)BuildMainContent);
            layout.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildAppBar(RenderTreeBuilder appBar)
    {
        // MudHidden hides its content at the given breakpoint unless Invert is set, so the logo
        // shows only from medium width up and the menu button below it shows only at small widths
        // and below.
        appBar.OpenComponent<MudHidden>(12);
        appBar.AddAttribute(13, "Breakpoint", Breakpoint.SmAndDown);
        appBar.AddAttribute(14, "ChildContent", (RenderFragment)(hidden =>
        {
            hidden.OpenComponent<MudIcon>(15);
            hidden.AddAttribute(16, "Icon", logo);
            hidden.AddAttribute(17, "Size", Size.Large);
            hidden.CloseComponent();
        }));
        appBar.CloseComponent();

        appBar.OpenComponent<MudHidden>(19);
        appBar.AddAttribute(20, "Breakpoint", Breakpoint.MdAndUp);
        appBar.AddAttribute(21, "ChildContent", (RenderFragment)(hidden =>
        {
            hidden.OpenComponent<MudIconButton>(22);
            hidden.AddAttribute(23, "Icon", MenuIcon);
            hidden.AddAttribute(24, "Color", Color.Inherit);
            hidden.AddAttribute(25, "Edge", Edge.Start);
            hidden.AddAttribute(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DrawerToggle));
            hidden.CloseComponent();
        }));
        appBar.CloseComponent();

        // The h6 title is hidden on extra-small screens, and the inverted copy below shows a
        // smaller subtitle2 title only there, so exactly one title is visible at any width.
        appBar.OpenComponent<MudHidden>(28);
        appBar.AddAttribute(29, "Breakpoint", Breakpoint.Xs);
        appBar.AddAttribute(30, "ChildContent", (RenderFragment)(hidden =>
        {
            hidden.OpenComponent<MudText>(31);
            hidden.AddAttribute(32, "Typo", Typo.h6);
            hidden.AddAttribute(33, "Class", "ml-4");
            hidden.AddAttribute(34, "ChildContent", (RenderFragment)(text => text.AddContent(35, "Galium Portal")));
            hidden.CloseComponent();
        }));
        appBar.CloseComponent();

        appBar.OpenComponent<MudHidden>(37);
        appBar.AddAttribute(38, "Breakpoint", Breakpoint.Xs);
        appBar.AddAttribute(39, "Invert", true);
        appBar.AddAttribute(40, "ChildContent", (RenderFragment)(hidden =>
        {
            hidden.OpenComponent<MudText>(41);
            hidden.AddAttribute(42, "Typo", Typo.subtitle2);
            hidden.AddAttribute(43, "ChildContent", (RenderFragment)(text => text.AddContent(44, "Galium Portal")));
            hidden.CloseComponent();
        }));
        appBar.CloseComponent();

        appBar.OpenComponent<MudSpacer>(46);
        appBar.CloseComponent();

        // Shows the selected organization's icon; right 315px places it just left of the
        // 300px-wide select anchored at right -20px, whose left edge sits 280px from the right,
        // leaving a 35px gap.
        appBar.OpenComponent<MudAvatar>(48);
        appBar.AddAttribute(49, "Color", Color.Dark);
        appBar.AddAttribute(50, "Variant", Variant.Outlined);
        appBar.AddAttribute(51, "Size", Size.Large);
        appBar.AddAttribute(52, "Style", "position: absolute;right: 315px;top:6px");
        appBar.AddAttribute(53, "ChildContent", (RenderFragment)(avatar => { avatar.OpenComponent<MudImage>(0); avatar.AddAttribute(1, "Src", selected.icon); avatar.CloseComponent(); }));
        appBar.CloseComponent();

        appBar.OpenComponent<MudSelect<Organization>>(55);
        appBar.AddAttribute(56, "Style", "position: absolute;color: white;width: 300px;margin-top:-23px;right: -20px");
        // Closing the dropdown, not changing the value, triggers the save-and-reload sequence.
        appBar.AddAttribute(57, "OnClose", EventCallback.Factory.Create(this, OnAdornmentChange));
        appBar.AddAttribute(58, "ToStringFunc", converter);
        appBar.AddAttribute(59, "Label", "Network");
        appBar.AddAttribute(60, "Variant", Variant.Outlined);
        appBar.AddAttribute(61, "AnchorOrigin", Origin.CenterCenter);
        appBar.AddAttribute(62, "Underline", false);
        appBar.AddAttribute(63, "OpenIcon", "");
        // Value and ValueChanged together form a manual two-way binding that keeps selected
        // updated from the picker.
        appBar.AddAttribute(64, "Value", selected);
        appBar.AddAttribute(65, "ValueChanged", EventCallback.Factory.Create<Organization>(this, value => selected = value));
        appBar.AddAttribute(66, "ChildContent", (RenderFragment)(select =>
        {
            foreach (var p in organizations)
            {
                select.OpenComponent<MudSelectItem<Organization>>(67);
                select.AddAttribute(68, "Value", p);
                select.CloseComponent();
            }
        }));
        appBar.CloseComponent();
    }

    private void BuildMainContent(RenderTreeBuilder content)
    {
        content.OpenComponent<Toolbar>(102);
        content.CloseComponent();

        content.OpenComponent<MudHidden>(80);
        content.AddAttribute(81, "Breakpoint", Breakpoint.SmAndDown);
        content.AddAttribute(82, "ChildContent", (RenderFragment)(hidden =>
        {
            hidden.OpenComponent<MudToolBar>(83);
            hidden.AddAttribute(84, "Gutters", false);
            hidden.AddAttribute(85, "ChildContent", (RenderFragment)(toolBar =>
            {
                toolBar.OpenComponent<MudIconButton>(86);
                toolBar.AddAttribute(87, "Icon", MenuIcon);
                toolBar.AddAttribute(88, "Color", Color.Inherit);
                toolBar.AddAttribute(89, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DrawerToggle));
                toolBar.AddAttribute(90, "Class", "ml-3");
                toolBar.CloseComponent();

                toolBar.OpenComponent<MudBreadcrumbs>(92);
                toolBar.AddAttribute(93, "Items", _items);
                toolBar.CloseComponent();

                toolBar.OpenComponent<MudSpacer>(95);
                toolBar.CloseComponent();
            }));
            hidden.CloseComponent();
        }));
        content.CloseComponent();

        content.OpenComponent<MudContainer>(97);
        content.AddAttribute(98, "MaxWidth", MaxWidth.False);
        content.AddAttribute(99, "Class", "mt-4");
        content.AddAttribute(100, "ChildContent", (RenderFragment)(container => container.AddContent(101, Body)));
        content.CloseComponent();

        content.OpenComponent<ModalDialog>(103);
        content.CloseComponent();
        content.OpenComponent<Notifier>(104);
        content.CloseComponent();
        content.OpenComponent<ZoomImage>(105);
        content.CloseComponent();
        content.OpenComponent<AccountPicker>(106);
        content.CloseComponent();
    }

    #endregion

    #region OnChange

    /// <summary>
    /// The MudSelect component does not allow for the two-way binding to work appropriately, so when it closes
    /// the selected organization is stored as the user's active organization and the current page is navigated to again.
    /// </summary>
    async Task OnAdornmentChange()
    {
        // The work is started and not awaited, so the handler returns at once. The 500 ms wait
        // runs before selected is read, which gives a ValueChanged that arrives after OnClose time
        // to update it.
        _ = Task.Run(async () =>
        {
            await Task.Delay(500);
            // The local user is updated before the server call, so its CurrentOrg changes even if
            // the request fails.
            UserProvider.User.CurrentOrg = selected.id;
            await Website.Shared.Models.Database.DataCoreDTO.UpdateActiveOrg(httpClient, selected.id);
            // forceLoad reloads the whole app from the server at the same URL, so every component,
            // including this layout, is rebuilt for the new organization.
            navMan.NavigateTo(navMan.Uri, forceLoad: true);
        });

        // Re-renders immediately, while the background save is still pending.
        StateHasChanged();

    }
    #endregion
    #region Public Events

    /// <summary>
    /// Lets code holding Instance request a re-render of the layout, for example after shared state
    /// that the layout reads has changed.
    /// </summary>
    public void UpdateState()
    {
        StateHasChanged();
    }

    #endregion

    protected override async Task OnInitializedAsync()
    {
        // Publishes this layout through the static field before any other code can reach it
        // through Instance.
        Instance = this;
        StateHasChanged();
    }
}
