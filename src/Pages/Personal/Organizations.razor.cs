/*
 * Renders the signed-in user's organizations page by building its render tree by hand with
 * MudBlazor and ApexCharts components. OnInitializedAsync redirects unauthenticated users to
 * login, loads the organizations, and builds one alert series list, one chart slot and one options
 * object per organization, stored at the same index that Graphs maps from the organization id.
 * Until that finishes, PageLoading makes the page show only a spinner. After that it shows header
 * buttons, an invites badge and one card per organization with a weekly alert chart and a
 * Battlemetrics badge. Create, edit, leave/delete, invites and Battlemetrics actions each open a
 * dialog. UpdateOrgs and a confirmed Battlemetrics dialog rerun initialization and re-render.
 */
using System.Net.Http;
using System.Net.Http.Json;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Website.Client.Services;
using MudBlazor;
using ApexCharts;

using Website.Client.Shared;

using Website.Shared.Models;
using Website.Shared.Models.Database;
using Website.Shared.Helpers;

using Color = MudBlazor.Color;
using Size = MudBlazor.Size;
using Variant = MudBlazor.Variant;

namespace Website.Client.Pages.Personal;

/// <summary>
/// Only authorized users can reach the page at /personal/organizations, and OnInitializedAsync also
/// checks authentication through the user provider before it loads any data.
/// </summary>
[Authorize]
[Route("/personal/organizations")]
public class Organizations : ComponentBase
{
    [Inject]
    IDialogService DialogService { get; set; }
    [Inject]
    ISnackbar Snackbar { get; set; }
    [Inject]
    private ClientUserProvider UserProvider { get; set; }
    [Inject]
    private HttpClient httpClient { get; set; }
    [Inject]
    NavigationManager navMan { get; set; }

    string Name;
    string Email;
    /// <summary>
    /// Filled from the user provider during initialization and compared with an organization's
    /// owner to choose between delete and leave.
    /// </summary>
    string SteamID;
    string Description;
    string ProfileColor;
    string AvatarImageURL;
    bool test = true;

    /// <summary>
    /// Replaced with the current user's invites on each initialization; its count decides whether
    /// the invites button is wrapped in a numbered badge.
    /// </summary>
    List<Invite> _invites = new List<Invite>();
    /// <summary>
    /// Maps an organization id to its index in DailyAlerts, GraphChart and GraphOptions; entries
    /// are overwritten on each initialization but never removed.
    /// </summary>
    Dictionary<Guid, int> Graphs = new Dictionary<Guid, int>();

    /// <summary>
    /// One daily alert list per organization, added in the same order as _organizations.
    /// </summary>
    List<List<DashboardGraph>> DailyAlerts = new List<List<DashboardGraph>>();
    /// <summary>
    /// Starts true so the first render shows a spinner; set false once initialization completes and
    /// never set back, so later reloads keep showing the old cards while data refreshes.
    /// </summary>
    bool PageLoading = true;

    List<Organization> _organizations = new List<Organization>();

    /// <summary>
    /// Static field assigned to whichever instance most recently ran initialization as an
    /// authenticated user.
    /// </summary>
    public static Organizations Instance;

    /// <summary>
    /// SVG path markup passed as a badge Icon: CheckIcon marks a linked Battlemetrics account and
    /// CloseIcon marks an unlinked one.
    /// </summary>
    private const string CheckIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16.17L4.83 12l-1.42 1.41L9 19 21 7l-1.41-1.41z\"/>";
    private const string CloseIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";

    /// <summary>
    /// Wraps all page content in an AuthorizeView that supplies only an Authorized fragment, so
    /// RenderAuthorized output appears only for authorized users; the stylesheet link is emitted
    /// before the check.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<link href=\"~/site.css\" rel=\"stylesheet\">\r\n");
        builder.OpenComponent<AuthorizeView>(1);
        // The authentication state passed in as context is ignored; the fragment simply points at
        // RenderAuthorized.
        builder.AddAttribute(2, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderAuthorized));
        builder.CloseComponent();
    }

    void RenderAuthorized(RenderTreeBuilder builder)
    {
        // Returns right after the spinner, so the title, buttons and grid are not built while data
        // is still loading.
        if (PageLoading)
        {
            builder.OpenComponent<MudProgressCircular>(0);
            builder.AddAttribute(1, "Color", Color.Primary);
            builder.AddAttribute(2, "Style", "height:300px;width:300px;margin-left: 40%;margin-top: 10%");
            builder.AddAttribute(3, "Indeterminate", true);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudText>(4);
        builder.AddAttribute(5, "Typo", Typo.h5);
        builder.AddAttribute(6, "Color", Color.Primary);
        builder.AddAttribute(7, "Class", "mb-4");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Organizations")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(9);
        builder.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNewOrgItem));
        builder.AddAttribute(11, "Style", "position: absolute; right: 48px;margin-top: -43px;");
        builder.AddAttribute(12, "Variant", Variant.Filled);
        builder.AddAttribute(13, "Size", Size.Medium);
        builder.AddAttribute(14, "Color", Color.Success);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Create New")));
        builder.CloseComponent();

        // With invites pending, the badge carries the absolute position and the button inside gets
        // no style of its own; with none, the button is positioned directly, 25px further right
        // than the badge. For example, three pending invites show a red badge reading 3.
        if (_invites.Count > 0)
        {
            builder.OpenComponent<MudBadge>(16);
            builder.AddAttribute(17, "Style", "position: absolute; right: 175px;margin-top: -43px !important;");
            builder.AddAttribute(18, "Content", _invites.Count);
            builder.AddAttribute(19, "Color", Color.Error);
            builder.AddAttribute(20, "Overlap", true);
            builder.AddAttribute(21, "Class", "mx-6 my-4");
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(b => RenderInvitesButton(b, null)));
            builder.CloseComponent();
        }
        else
        {
            RenderInvitesButton(builder, "position: absolute; right: 200px;margin-top: -43px;");
        }

        builder.OpenComponent<MudGrid>(23);
        builder.AddAttribute(24, "ChildContent", (RenderFragment)(b =>
        {
            // Renders one card per organization in the order the server returned them.
            for (int x = 0; x < _organizations.Count; x++)
            {
                Organization organization = _organizations[x];
                RenderOrganization(b, organization);
            }
        }));
        builder.CloseComponent();
    }

    void RenderInvitesButton(RenderTreeBuilder builder, string style)
    {
        builder.OpenComponent<MudButton>(0);
        if (style != null)
            builder.AddAttribute(1, "Style", style);
        builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenInvitesOrgItem));
        builder.AddAttribute(3, "Variant", Variant.Filled);
        builder.AddAttribute(4, "Size", Size.Medium);
        builder.AddAttribute(5, "Color", Color.Primary);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Invites")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses fixed sequence numbers 100 to 104, so a caller's own attribute sequence numbers on the
    /// same component must stay clear of that range. On MudBlazor's 12-column grid, 6 gives two
    /// cards per row and 12 gives a full-width item.
    /// </summary>
    void AddGridSizes(RenderTreeBuilder builder, int size)
    {
        builder.AddAttribute(100, "xs", size);
        builder.AddAttribute(101, "sm", size);
        builder.AddAttribute(102, "md", size);
        builder.AddAttribute(103, "lg", size);
        builder.AddAttribute(104, "xl", size);
    }

    void RenderOrganization(RenderTreeBuilder builder, Organization organization)
    {
        builder.OpenComponent<MudItem>(0);
        AddGridSizes(builder, 6);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudPaper>(0);
            item.AddAttribute(1, "Elevation", 20);
            item.AddAttribute(2, "Height", "535px");
            item.AddAttribute(3, "Class", "border-l-8 border-solid mt-4");
            // The organization's color string becomes the left border color of its card.
            item.AddAttribute(4, "Style", "border-color:" + organization.color + ";width: 98%");
            item.AddAttribute(5, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudListItem<object>>(0);
                paper.AddAttribute(1, "ChildContent", (RenderFragment)(list => RenderOrganizationContent(list, organization)));
                paper.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    void RenderOrganizationContent(RenderTreeBuilder builder, Organization organization)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-row");

        builder.OpenComponent<MudAvatar>(2);
        builder.AddAttribute(3, "Size", Size.Large);
        builder.AddAttribute(4, "Color", Color.Dark);
        builder.AddAttribute(5, "Variant", Variant.Outlined);
        builder.AddAttribute(6, "Class", "mud-elevation-25");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(avatar => { avatar.OpenComponent<MudImage>(0); avatar.AddAttribute(1, "Src", organization.icon); avatar.CloseComponent(); }));
        builder.CloseComponent();

        builder.OpenComponent<MudGrid>(8);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(0);
            AddGridSizes(grid, 12);
            grid.AddAttribute(1, "ChildContent", (RenderFragment)(b => RenderOrganizationHeader(b, organization)));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(2);
            AddGridSizes(grid, 12);
            grid.AddAttribute(3, "ChildContent", (RenderFragment)(b => RenderOrganizationChart(b, organization)));
            grid.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();

        // A nonzero bm_id is treated as linked and shows the green check badge; zero shows the red
        // close badge. Both badges open the same linking dialog.
        if (organization.bm_id != 0)
            RenderBattlemetricsBadge(builder, organization, Color.Success, CheckIcon);
        else
            RenderBattlemetricsBadge(builder, organization, Color.Error, CloseIcon);
    }

    void RenderOrganizationHeader(RenderTreeBuilder builder, Organization organization)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddAttribute(1, "id", "k-chart");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(container =>
        {
            container.OpenComponent<MudText>(0);
            container.AddAttribute(1, "Typo", Typo.h4);
            container.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(0, organization.name);
                text.AddContent(1, " | ");
                text.AddContent(2, GetSubscriptionStatus(organization.Subscription));
            }));
            container.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(3);
        // The lambda captures this card's organization, so each button passes its own owner and
        // id.
        builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenLeaveOrgItem(organization.owner, organization.id)));
        builder.AddAttribute(5, "Style", "position: absolute; right: 95px;margin-top: -43px;");
        builder.AddAttribute(6, "Variant", Variant.Filled);
        builder.AddAttribute(7, "Size", Size.Medium);
        builder.AddAttribute(8, "Color", Color.Error);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(b => b.AddContent(0, GetLeaveText(organization.owner))));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(10);
        builder.AddAttribute(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditOrgItem(organization.id)));
        // Editing is disabled for organizations without a manager; the Battlemetrics button uses
        // the same rule.
        builder.AddAttribute(12, "Disabled", ShouldDisable(organization));
        builder.AddAttribute(13, "Style", "position: absolute; right: 15px;margin-top: -43px;");
        builder.AddAttribute(14, "Variant", Variant.Filled);
        builder.AddAttribute(15, "Size", Size.Medium);
        builder.AddAttribute(16, "Color", Color.Success);
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(b => b.AddContent(0, "EDIT")));
        builder.CloseComponent();
    }

    void RenderOrganizationChart(RenderTreeBuilder builder, Organization organization)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddAttribute(1, "id", "k-chart");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(container =>
        {
            // The id must be present in Graphs, which initialization guarantees for every loaded
            // organization; the index selects that organization's chart options.
            int index = Graphs[organization.id];
            container.OpenComponent<ApexChart<DashboardGraph>>(0);
            container.AddAttribute(1, "Height", 390);
            container.AddAttribute(2, "Options", GraphOptions[index]);
            container.AddAttribute(3, "Title", "Alerts (Last 7 days)");
            container.AddAttribute(4, "ChildContent", (RenderFragment)(chart =>
            {
                // Sequence numbers 0, 10, 20 and 30 leave room for the five offset attributes
                // RenderAlertSeries adds after each one, so series frames never share a number.
                List<DashboardGraph> items = DailyAlerts[Graphs[organization.id]];
                RenderAlertSeries(chart, 0, items, "Cheating Alerts", p => p.Cheating);
                RenderAlertSeries(chart, 10, items, "Toxicity Alerts", p => p.Toxicity);
                RenderAlertSeries(chart, 20, items, "Teaming Alerts", p => p.Teaming);
                RenderAlertSeries(chart, 30, items, "Reports Alerts", p => p.Reports);
            }));
            // Replaces the placeholder chart stored at this organization's index with the actual
            // rendered chart component.
            container.AddComponentReferenceCapture(5, value => GraphChart[Graphs[organization.id]] = (ApexChart<DashboardGraph>)value);
            container.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Adds one area series named after the alert type, with time on the x axis. YAggregate sums
    /// the chosen field over the items grouped at one x value; for example, two points at the same
    /// time with Cheating 2 and 3 plot 5.
    /// </summary>
    void RenderAlertSeries(RenderTreeBuilder builder, int sequence, List<DashboardGraph> items, string name, Func<DashboardGraph, decimal> value)
    {
        builder.OpenComponent<ApexPointSeries<DashboardGraph>>(sequence);
        builder.AddAttribute(sequence + 1, "Items", items);
        builder.AddAttribute(sequence + 2, "SeriesType", SeriesType.Area);
        builder.AddAttribute(sequence + 3, "Name", name);
        builder.AddAttribute(sequence + 4, "XValue", new Func<DashboardGraph, object>(e => e.Time));
        builder.AddAttribute(sequence + 5, "YAggregate", new Func<IEnumerable<DashboardGraph>, decimal?>(e => e.Sum(value)));
        builder.CloseComponent();
    }

    void RenderBattlemetricsBadge(RenderTreeBuilder builder, Organization organization, Color color, string icon)
    {
        builder.OpenComponent<MudBadge>(0);
        builder.AddAttribute(1, "Style", "position: absolute;bottom: -36px;right: 30px;");
        builder.AddAttribute(2, "Color", color);
        builder.AddAttribute(3, "Icon", icon);
        builder.AddAttribute(4, "Overlap", true);
        builder.AddAttribute(5, "Bordered", true);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(badge =>
        {
            badge.OpenComponent<MudButton>(0);
            badge.AddAttribute(1, "Disabled", ShouldDisable(organization));
            // Clicking opens the linking dialog for this organization; the button is disabled when
            // the organization has no manager.
            badge.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => UpdateBattlemetrics(organization))));
            badge.AddAttribute(3, "Size", Size.Large);
            badge.AddAttribute(4, "Variant", Variant.Text);
            badge.AddAttribute(5, "Color", Color.Primary);
            badge.AddAttribute(6, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Battlemetrics Linked")));
            badge.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Also called again by UpdateBattlemetrics and UpdateOrgs. Clearing the three lists before
    /// refilling keeps index x aligned across DailyAlerts, GraphChart, GraphOptions and Graphs;
    /// without it, a reload would append and shift every index.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (UserProvider == null || !UserProvider.IsAuthenticated)
        {
            navMan.NavigateTo("/authentication/login", forceLoad: false, replace: false);
            return;
        }
        Instance = this;
        SteamID = UserProvider.SteamID;
        _invites = UserProvider.User.Invites;

        // The second argument is passed as true; any failure in the request propagates out of
        // initialization and PageLoading stays true.
        _organizations = await DataCoreDTO.GetOrganizations(httpClient, true);

        DailyAlerts.Clear();
        GraphChart.Clear();
        GraphOptions.Clear();
        for (int x = 0; x < _organizations.Count; x++)
		{
            Organization org = _organizations[x];
            DailyAlerts.Add(org.GraphPacket.DailyAlerts);
            // Every organization gets its own options object sharing the static light theme, with
            // the chart background overridden to a dark gray.
            ApexChartOptions<DashboardGraph> op = new ApexChartOptions<DashboardGraph>
            {
                Theme = _theme,
                Chart = {
                    Background = "#373740"
                },
            };
            // Placeholder only, so the index exists before rendering; the reference capture in
            // RenderOrganizationChart overwrites it.
            GraphChart.Add(new ApexChart<DashboardGraph>());
            GraphOptions.Add(op);
            Graphs[org.id] = x;
        }

        // Overwrites the first two breadcrumb entries of the shared layout list; the list must
        // already hold at least two items or these assignments throw.
        MainLayout._items[0] = new BreadcrumbItem("Personal", href: "#", disabled: false, icon: null);
        MainLayout._items[1] = new BreadcrumbItem("Account", href: "#", disabled: false, icon: null);
        // Sets the global snackbar position to top center on each initialization.
        Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
        PageLoading = false;
    }
    /// <summary>
    /// Static, so all instances of this page share these lists, and each initialization clears and
    /// rebuilds them for its own organizations.
    /// </summary>
    private static List<ApexChart<DashboardGraph>> GraphChart = new List<ApexChart<DashboardGraph>>();
    private static List<ApexChartOptions<DashboardGraph>> GraphOptions = new List<ApexChartOptions<DashboardGraph>>();


    private static readonly ApexCharts.Theme _theme = new ApexCharts.Theme {
            Mode = ApexCharts.Mode.Light,
            Palette = ApexCharts.PaletteType.Palette6
    };
    /// <summary>
    /// Waits for the linking dialog to close; a cancel leaves the page unchanged, and any other
    /// result reloads all organizations and re-renders so the badge reflects the new bm_id.
    /// </summary>
    async Task UpdateBattlemetrics(Organization organization)
    {
        var dialog = DialogService.Show<Pages.Components.BattlemetricsOrgDialog>("Battlemetrics Linking", new DialogParameters() {{ "Organization", organization }});
        var result = await dialog.Result;
        if (result.Canceled)
        {
            return;
        }
        await OnInitializedAsync();
        this.StateHasChanged();
    }
    /// <summary>
    /// An organization without a manager gets disabled edit and Battlemetrics buttons.
    /// </summary>
    bool ShouldDisable(Organization organization)
    {
        return !organization.HasManager;
    }
    /// <summary>
    /// The dialog result is not awaited, so this method itself never reloads the page after a new
    /// organization is created.
    /// </summary>
    void OpenNewOrgItem() {
        var options = new DialogOptions { CloseOnEscapeKey = true };

        DialogService.Show<Pages.Components.NewOrgDialog>("Create New Organization", options);
    }
    void OpenEditOrgItem(Guid orgID) {
        var options = new DialogOptions { CloseOnEscapeKey = true };

        DialogParameters parameters = new DialogParameters();
        parameters.Add("orgID", orgID);

        DialogService.Show<Pages.Components.EditOrgDialog>("Edit Organization", parameters, options);
    }
    /// <summary>
    /// The current user counts as owner when their SteamID equals the owner string; owners get a
    /// delete dialog, everyone else a leave dialog, matching the button text from GetLeaveText.
    /// </summary>
    void OpenLeaveOrgItem(string owner, Guid orgID) {
        bool isDelete = SteamID == owner;
        var options = new DialogOptions { CloseOnEscapeKey = true };

        DialogParameters parameters = new DialogParameters();
        parameters.Add("Delete", isDelete);
        parameters.Add("orgID", orgID);

        DialogService.Show<Pages.Components.LeaveOrgDialog>(isDelete ? "Delete Organization" : "Leave Organization", parameters, options);
    }
    void OpenInvitesOrgItem() {
        var options = new DialogOptions { CloseOnEscapeKey = true };

        DialogParameters parameters = new DialogParameters();
        // The dialog receives the page's current invites list under the key "_invites".
        parameters.Add("_invites", _invites);

        DialogService.Show<Pages.Components.InvitesDialog>("Invites", parameters, options);
    }
    /// <summary>
    /// Public entry point that reloads organizations, invites and chart data through initialization
    /// and then requests a re-render.
    /// </summary>
    public async Task UpdateOrgs()
    {
        await this.OnInitializedAsync();
        this.StateHasChanged();
    }
    /// <summary>
    /// Maps each subscription tier to its display label with price; None and any value outside the
    /// listed cases both show "No active subscription".
    /// </summary>
    string GetSubscriptionStatus(Website.Shared.Models.Subscription subscription) {
      switch (subscription) {
        case Subscription.None:
            return "No active subscription";
        case Subscription.Beta:
            return "Beta Testing";
        case Subscription.Starter:
            return "Starter 10$";
        case Subscription.Starter_Plus:
            return "Starter+ 20$";
        case Subscription.Pro:
            return "Pro 30$";
        case Subscription.Pro_Plus:
            return "Pro+ 50$";
        case Subscription.Enterprise:
            return "Enterprise 75$";
        case Subscription.Enterprise_Plus:
            return "Enterprise+ 100$";
        default:
            return "No active subscription";
        }
    }
    /// <summary>
    /// Returns DELETE for the owner and LEAVE for any other member, using the same SteamID
    /// comparison as OpenLeaveOrgItem.
    /// </summary>
    string GetLeaveText(string owner) {
        if (SteamID == owner)
            return "DELETE";
        return "LEAVE";
    }
    /// <summary>
    /// Public way to request a re-render without reloading any data.
    /// </summary>
    public void UpdateState()
    {
        this.StateHasChanged();
    }
}
