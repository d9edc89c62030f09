/*
 * Renders a staff page that sorts the members of the signed-in user's current organization into
 * four role columns (Owner, Management, Admin, Moderator), where members can be dragged between
 * columns, plus buttons that open dialogs for pending invites, inviting a user and removing a
 * user. OnInitializedAsync sends unauthenticated visitors to login. Otherwise it fetches the
 * member list and the organization through DataCoreDTO, then clears PageLoading so BuildRenderTree
 * draws the full layout instead of a spinner. Dropping a member on another column runs
 * ItemUpdated, which sends the new group to the server and then refetches the members. UpdateState
 * reruns the whole initialization on demand.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using Website.Shared.Models;
using Website.Client.Pages.Pages.Components;
using Website.Shared.Models.Database;

namespace Website.Client.Pages.Applications.PermissionManager;

/// <summary>
/// Routed at /staff/permission. Besides carrying the [Authorize] attribute, the page runs its own
/// authentication check through UserProvider in OnInitializedAsync.
/// </summary>
[Route("/staff/permission")]
[Authorize]
public class Permission : ComponentBase
{
    /// <summary>
    /// Starts true, so the first render shows only the spinner. Blazor renders once when
    /// OnInitializedAsync yields at its first await. The flag is cleared only at the very end of a
    /// complete initialization, so a redirect or a failed fetch leaves the spinner on screen.
    /// </summary>
    private bool PageLoading = true;
    /// <summary>
    /// Pending invites, replaced by the organization's list during initialization. Its Count
    /// decides whether the Invites button is wrapped in a count badge. It starts as an empty list
    /// rather than null.
    /// </summary>
    private List<Invite> _invites = new();
    /// <summary>
    /// Organization members as drop items. Each item's Place string names the column it is drawn
    /// in. ItemUpdated replaces the whole list after every drop, and RemoveUser passes it to its
    /// dialog as "Users".
    /// </summary>
    private List<DropItem> _roles = new();
    /// <summary>
    /// Stays null until initialization fetches it. ItemUpdated reads its id, which works because
    /// the drop container only exists once loading has finished.
    /// </summary>
    private Organization _organization;

    /// <summary>
    /// The build tree for the structure of the permission system
    /// </summary>
    /// <param name="__builder"></param>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        #region Loading Circle

        // While loading, only the spinner is emitted and the method returns early. None of the
        // buttons or drop zones exist yet, so no click or drop handler can run before the data has
        // arrived.
        if (PageLoading)
        {
            // Blazor's diffing matches frames between renders by these sequence numbers. Each call
            // site keeps a fixed literal, and any edit to the layout must keep the numbers unique
            // and in source order within the same builder.
            __builder.OpenComponent<MudBlazor.MudProgressCircular>(0);
            __builder.AddAttribute(1, "Color", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Primary));
            __builder.AddAttribute(2, "Style", "height:300px;width:300px;margin-left: 40%;margin-top: 10%");
            __builder.AddAttribute(3, "Indeterminate", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder.CloseComponent();
            return;
        }

        #endregion

        #region Invites Button

        // With one or more invites, the Invites button sits inside a red MudBadge showing the
        // count; for example, three pending invites show "3". With none, a plain button is drawn
        // instead, using its own right offset (330px rather than 310px on the badge).
        if (_invites.Count > 0)
        {
            __builder.OpenComponent<MudBlazor.MudBadge>(4);
            __builder.AddAttribute(5, "Style", "position: absolute; right: 310px;margin-top: -43px !important;");
            // The count is boxed to object because the badge's Content parameter is typed as
            // object.
            __builder.AddAttribute(6, "Content", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object>((object) _invites.Count));
            __builder.AddAttribute(7, "Color", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Error));
            __builder.AddAttribute(8, "Overlap", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder.AddAttribute(9, "Class", "mx-6 my-4");
            __builder.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder2 =>
            {
                __builder2.OpenComponent<MudBlazor.MudButton>(11);
                // The synchronous OpenInvitesOrgItem is wrapped in an EventCallback with this page
                // as receiver. After the handler returns, the page re-renders.
                __builder2.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(12, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object) this, new Action(OpenInvitesOrgItem))));
                __builder2.AddAttribute(13, "Variant", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Filled));
                __builder2.AddAttribute(14, "Size", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Medium));
                __builder2.AddAttribute(15, "Color", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Primary));
                __builder2.AddAttribute(16, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder3 =>
                {
                    __builder3.AddContent(17, "Invites");
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        else
        {
            // The same Invites button and handler as the badge branch, but with no badge wrapped
            // around it.
            __builder.OpenComponent<MudBlazor.MudButton>(18);
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(19, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object) this, new Action(OpenInvitesOrgItem))));
            __builder.AddAttribute(20, "Style", "position: absolute; right: 330px;margin-top: -43px;");
            __builder.AddAttribute(21, "Variant", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Filled));
            __builder.AddAttribute(22, "Size", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Medium));
            __builder.AddAttribute(23, "Color", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Primary));
            __builder.AddAttribute(24, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder2 =>
            {
                __builder2.AddContent(25, "Invites");
            }));
            __builder.CloseComponent();
        }

        #endregion
        
        #region Invite User Button

        // Drawn whenever loading has finished, whatever the invite count. It opens
        // InviteUserDialog with no parameters.
        __builder.OpenComponent<MudBlazor.MudButton>(26);
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(27, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object) this, new Action(OpenInviteUserItem))));
        __builder.AddAttribute(28, "Style", "position: absolute; right: 188px;margin-top: -43px;");
        __builder.AddAttribute(29, "Variant", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Filled));
        __builder.AddAttribute(30, "Size", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Medium));
        __builder.AddAttribute(31, "Color", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Success));
        __builder.AddAttribute(32, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder2 =>
        {
            __builder2.AddContent(33, "Invite User");
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(34, "\r\n    ");

        #endregion

        #region Remove User Button

        __builder.OpenComponent<MudBlazor.MudButton>(35);
        // RemoveUser is wrapped as a Func<Task>, so the EventCallback awaits it before
        // re-rendering the page.
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(36, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object) this, new Func<System.Threading.Tasks.Task>(RemoveUser))));
        __builder.AddAttribute(37, "Style", "position: absolute; right: 30px;margin-top: -43px;");
        __builder.AddAttribute(38, "Variant", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Filled));
        __builder.AddAttribute(39, "Size", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Medium));
        __builder.AddAttribute(40, "Color", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Error));
        __builder.AddAttribute(41, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder2 =>
        {
            __builder2.AddContent(42, "Remove User");
        }));
        __builder.CloseComponent();
        
        #endregion
        
        #region Drop Table

        // Every member in _roles is handed to one container. ItemsSelector then decides which zone
        // draws each item by comparing its Place to the zone Identifier with exact, case-sensitive
        // string equality. For example, an item with Place "Admin" appears only in the Admin
        // column, and an item whose Place matches none of the four identifiers appears in no
        // column at all.
        __builder.OpenComponent<MudBlazor.MudDropContainer<DropItem>>(43);
        __builder.AddAttribute(44, "Items", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IEnumerable<DropItem>>(_roles));
        __builder.AddAttribute(45, "ItemsSelector", (Func<DropItem, string, bool>) ((item, dropzone) => item.Place == dropzone));
        // When a card is dropped, ItemUpdated receives the dragged item and the Identifier of the
        // zone it landed on.
        __builder.AddAttribute<MudItemDropInfo<DropItem>>(46, "ItemDropped", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<MudItemDropInfo<DropItem>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MudItemDropInfo<DropItem>>((object) this, new Func<MudItemDropInfo<DropItem>, System.Threading.Tasks.Task>(ItemUpdated))));
        __builder.AddAttribute(47, "Class", "d-flex flex-column flex-grow-1");
        __builder.AddAttribute(48, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder2 =>
        {
            // Four MudItems, each xs=3 and md=3, take 3 of the grid's 12 columns apiece, so the
            // four role columns share a single row at both breakpoints.
            __builder2.OpenComponent<MudBlazor.MudGrid>(49);
            __builder2.AddAttribute(50, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder3 =>
            {
                __builder3.OpenComponent<MudBlazor.MudItem>(51);
                __builder3.AddAttribute(52, "xs", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(3));
                __builder3.AddAttribute(53, "md", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(3));
                __builder3.AddAttribute(54, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder4 =>
                {
                    __builder4.OpenComponent<MudBlazor.MudDropZone<DropItem>>(55);
                    __builder4.AddAttribute(56, "Style", "min-height: 640px");
                    // This Identifier must equal the Place strings the server returns for owners.
                    // It is also what ItemUpdated would send as the group name, but it rejects
                    // moves out of this zone.
                    __builder4.AddAttribute(57, "Identifier", "Owner");
                    __builder4.AddAttribute(58, "Elevation", "15");
                    __builder4.AddAttribute(59, "Class", "rounded-lg mud-alert-text-secondary pa-4 flex-grow-1");
                    // Cards can be reordered within a zone, but the order is not kept. ItemUpdated
                    // sends only the zone name and then replaces _roles with a fresh fetch.
                    __builder4.AddAttribute(60, "AllowReorder", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder4.AddAttribute(61, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder5 =>
                    {
                        __builder5.OpenComponent<MudBlazor.MudText>(62);
                        __builder5.AddAttribute(63, "Typo", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.input));
                        __builder5.AddAttribute(64, "Class", "ma-2");
                        __builder5.AddAttribute(65, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder6 =>
                        {
                            __builder6.AddContent(66, "Owner");
                        }));
                        __builder5.CloseComponent();
                    }));
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(67, "\r\n\r\n                    ");
                __builder3.OpenComponent<MudBlazor.MudItem>(68);
                __builder3.AddAttribute(69, "xs", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(3));
                __builder3.AddAttribute(70, "md", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(3));
                __builder3.AddAttribute(71, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder4 =>
                {
                    __builder4.OpenComponent<MudBlazor.MudDropZone<DropItem>>(72);
                    __builder4.AddAttribute(73, "Style", "min-height: 640px");
                    // When a member is dropped here, "Management" is passed to UpdateGroup as the
                    // new group, and it must match the Place values the server returns.
                    __builder4.AddAttribute(74, "Identifier", "Management");
                    __builder4.AddAttribute(75, "Elevation", "15");
                    __builder4.AddAttribute(76, "Class", "rounded-lg mud-alert-text-success pa-4 flex-grow-1");
                    __builder4.AddAttribute(77, "AllowReorder", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder4.AddAttribute(78, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder5 =>
                    {
                        __builder5.OpenComponent<MudBlazor.MudText>(79);
                        __builder5.AddAttribute(80, "Typo", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.input));
                        __builder5.AddAttribute(81, "Class", "ma-2");
                        __builder5.AddAttribute(82, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder6 =>
                        {
                            __builder6.AddContent(83, "Management");
                        }));
                        __builder5.CloseComponent();
                    }));
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(84, "\r\n\r\n                    ");
                __builder3.OpenComponent<MudBlazor.MudItem>(85);
                __builder3.AddAttribute(86, "xs", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(3));
                __builder3.AddAttribute(87, "md", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(3));
                __builder3.AddAttribute(88, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder4 =>
                {
                    __builder4.OpenComponent<MudBlazor.MudDropZone<DropItem>>(89);
                    __builder4.AddAttribute(90, "Style", "min-height: 640px");
                    // "Admin" is both the Place value that selects cards for this column and the
                    // group name sent when a member is dropped here.
                    __builder4.AddAttribute(91, "Identifier", "Admin");
                    __builder4.AddAttribute(92, "Elevation", "15");
                    __builder4.AddAttribute(93, "Class", "rounded-lg mud-alert-text-warning pa-4 flex-grow-1");
                    __builder4.AddAttribute(94, "AllowReorder", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder4.AddAttribute(95, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder5 =>
                    {
                        __builder5.OpenComponent<MudBlazor.MudText>(96);
                        __builder5.AddAttribute(97, "Typo", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.input));
                        __builder5.AddAttribute(98, "Class", "ma-2");
                        __builder5.AddAttribute(99, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder6 =>
                        {
                            __builder6.AddContent(100, "Admin");
                        }));
                        __builder5.CloseComponent();
                    }));
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(101, "\r\n\r\n                    ");
                __builder3.OpenComponent<MudBlazor.MudItem>(102);
                __builder3.AddAttribute(103, "xs", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(3));
                __builder3.AddAttribute(104, "md", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(3));
                __builder3.AddAttribute(105, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder4 =>
                {
                    __builder4.OpenComponent<MudBlazor.MudDropZone<DropItem>>(106);
                    __builder4.AddAttribute(107, "Style", "min-height: 640px");
                    // "Moderator" is both the Place value that selects cards for this column and
                    // the group name sent when a member is dropped here.
                    __builder4.AddAttribute(108, "Identifier", "Moderator");
                    __builder4.AddAttribute(109, "Elevation", "15");
                    __builder4.AddAttribute(110, "Class", "rounded-lg mud-alert-text-info pa-4 flex-grow-1");
                    __builder4.AddAttribute(111, "AllowReorder", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder4.AddAttribute(112, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder5 =>
                    {
                        __builder5.OpenComponent<MudBlazor.MudText>(113);
                        __builder5.AddAttribute(114, "Typo", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.input));
                        __builder5.AddAttribute(115, "Class", "ma-2");
                        __builder5.AddAttribute(116, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder6 =>
                        {
                            __builder6.AddContent(117, "Moderator");
                        }));
                        __builder5.CloseComponent();
                    }));
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        // Draws one card per member. context is the DropItem being rendered, so avatar, name
        // colour, name and ID all come from that item.
        __builder.AddAttribute(118, "ItemRenderer", (Microsoft.AspNetCore.Components.RenderFragment<DropItem>) (context => __builder2 =>
        {
            __builder2.OpenComponent<MudBlazor.MudPaper>(119);
            __builder2.AddAttribute(120, "Elevation", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(10));
            __builder2.AddAttribute(121, "Class", "d-flex flex-row pt-6 pb-4");
            __builder2.AddAttribute(122, "Style", "height:100px;margin-bottom:10px");
            __builder2.AddAttribute(123, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder3 =>
            {
                __builder3.OpenComponent<MudBlazor.MudAvatar>(124);
                __builder3.AddAttribute(125, "Style", "width:54px; height:54px;");
                __builder3.AddAttribute(126, "Size", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Large));
                __builder3.AddAttribute(127, "Color", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Dark));
                __builder3.AddAttribute(128, "Variant", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Outlined));
                // Sequence numbers restart at 0 here because this fragment is rendered as the
                // avatar's child content, in its own builder.
                __builder3.AddAttribute(129, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder4 => { __builder4.OpenComponent<MudBlazor.MudImage>(0); __builder4.AddAttribute(1, "Src", context.Avatar); __builder4.CloseComponent(); }));
                __builder3.AddAttribute(130, "Class", "mx-4");
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(131, "\r\n                    ");
                __builder3.OpenElement(132, "div");
                __builder3.OpenComponent<MudBlazor.MudText>(133);
                // The item's Color string is spliced into an inline CSS style. A null Color gives
                // "color:;", which leaves the text colour unset.
                __builder3.AddAttribute(134, "Style", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("color:" + context.Color + ";"));
                __builder3.AddAttribute(135, "Typo", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.h5));
                __builder3.AddAttribute(136, "Class", "mud-text-secondary mb-n1");
                __builder3.AddAttribute(137, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder4 => __builder4.AddContent(138, context.Name)));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(139, "\r\n                        ");
                __builder3.OpenComponent<MudBlazor.MudText>(140);
                __builder3.AddAttribute(141, "Typo", (object) Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.subtitle1));
                // The member's ID is shown under the name in smaller type.
                __builder3.AddAttribute(142, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder4 => __builder4.AddContent(143, context.ID)));
                __builder3.CloseComponent();
                __builder3.CloseElement();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        #endregion
    }


    /// <summary>
    /// Used for drop errors, and its position setting is changed during initialization.
    /// </summary>
    [Inject] private ISnackbar Snackbar { get; set; }
    /// <summary>
    /// Passed to every DataCoreDTO call on this page.
    /// </summary>
    [Inject] private HttpClient httpClient { get; set; }
    /// <summary>
    /// Used only for the redirect to login.
    /// </summary>
    [Inject] private NavigationManager navMan { get; set; }
    /// <summary>
    /// Supplies the authentication check and the CurrentOrg id used for every fetch.
    /// </summary>
    [Inject] private Website.Client.Services.ClientUserProvider UserProvider { get; set; }
    /// <summary>
    /// Opens all three dialogs: invites, invite user and remove user.
    /// </summary>
    [Inject] IDialogService DialogService { get; set; }
    
    /// <summary>
    /// The current instance of the permission page
    /// </summary>
    public static Permission _instance;


    /// <summary>
    /// The method for removing a user from the group
    /// </summary>
    /// <returns></returns>
    private async Task RemoveUser()
    {
        //We are defining the options for the dialog
        var options = new DialogOptions { CloseOnEscapeKey = true };
        //We are defining the parameters for the dialog
        var parameters = new DialogParameters
        {
            { "Users", _roles },
            { "OrgID", UserProvider.User.CurrentOrg }
        };
                
        //We show the dialog
        DialogService.Show<RemoveUserDialog>("Remove User", parameters, options);
    }

    /// <summary>
    /// Reruns the full initialization (authentication check, both fetches and breadcrumbs) and then
    /// re-renders. PageLoading is not set back to true, so the current content stays visible while
    /// the new data loads. Because the method is public and _instance is static, other code can
    /// refresh the most recently initialized page.
    /// </summary>
    public async Task UpdateState()
    {
        await OnInitializedAsync();
        // Calling OnInitializedAsync directly is not a lifecycle call, so the framework will not
        // re-render afterwards on its own; this call does it.
        StateHasChanged();
    }

    /// <summary>
    /// A method that is run at the start of the page loading
    /// </summary>
    /// <returns></returns>
    protected override async Task OnInitializedAsync()
    {
        // Set before the authentication check, so even a page that is about to redirect becomes
        // the current instance. The field is static, so it is shared by every instance of this
        // page and each initialization overwrites it.
        _instance = this;
        // A missing provider or an unauthenticated user triggers a client-side navigation to
        // login. Both flags are false: no forced reload and no history replacement.
        if (UserProvider == null || !UserProvider.IsAuthenticated)
        {
            navMan.NavigateTo("/authentication/login", false, false);
            // PageLoading stays true, so only the spinner renders until the navigation takes
            // effect.
            return;
        }

        // Changes the configuration of the injected snackbar service itself, so later messages
        // shown through that service also appear top-centre.
        Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;

        //Get the organization users and invites
        _roles = await DataCoreDTO.GetOrganizationUsers(httpClient, UserProvider.User.CurrentOrg);
        // The two requests run one after the other for the same CurrentOrg. If either throws, the
        // method stops before PageLoading is cleared.
        _organization = await DataCoreDTO.GetOrganization(httpClient, UserProvider.User.CurrentOrg);
        // Invites come from the organization object rather than from a separate request.
        _invites = _organization.invites;

        // Overwrites the first two entries of the layout's static breadcrumb list, so that list
        // must already hold at least two items.
        Website.Client.Shared.MainLayout._items[0] = new BreadcrumbItem("Staff", "#");
        Website.Client.Shared.MainLayout._items[1] = new BreadcrumbItem("Permissions", "#");
        // Cleared last, so the spinner stays until every fetch and both breadcrumbs are done.
        // Blazor renders again once OnInitializedAsync completes.
        PageLoading = false;
    }

    /// <summary>
    /// Opens the invites dialog
    /// </summary>
    private void OpenInvitesOrgItem()
    {
        //We are defining the options for the dialog
        var options = new DialogOptions { CloseOnEscapeKey = true };
        //We are defining the parameters for the dialog
        var parameters = new DialogParameters
        {
            { "_invites", _invites }
        };
                
        //We show the dialog
        DialogService.Show<OrgInviteDialog>("Invites", parameters, options);
    }

    /// <summary>
    /// Opens the invite user dialog
    /// </summary>
    private void OpenInviteUserItem()
    {
        //We are defining the options for the dialog
        var options = new DialogOptions { CloseOnEscapeKey = true };

        //We show the dialog
        DialogService.Show<InviteUserDialog>("Invite User", options);
    }
    
    /// <summary>
    /// A method for when an item has been dragged and dropped. This updates the database and the general interface to reflect this change.
    /// </summary>
    private async Task ItemUpdated(MudItemDropInfo<DropItem> dropItem)
    {
        // Place still holds the zone the card came from, so any card dragged out of Owner is
        // ignored. No request or refetch happens, and the re-render that follows the EventCallback
        // draws the card back in Owner because its Place is unchanged.
        if (dropItem.Item.Place == "Owner")
        {
            return;
        }
        try
        {
            // Sends the organization id, the member's ID and the target zone name as the new
            // group. Place is updated only after this call returns without throwing.
            await DataCoreDTO.UpdateGroup(httpClient, _organization.id, dropItem.Item.ID, dropItem.DropzoneIdentifier);
            dropItem.Item.Place = dropItem.DropzoneIdentifier;
        }
        catch (HttpRequestException)
        {
            // Only HttpRequestException is caught here; any other exception propagates out of the
            // drop handler. For a member named X dropped on Admin, the message reads "Error: X
            // cannot be moved to Admin!".
            Snackbar.Add($"Error: {dropItem.Item.Name} cannot be moved to {dropItem.DropzoneIdentifier}!", Severity.Error);
        }
        // The list is refetched whether the update succeeded or failed, so every card is redrawn
        // in the column given by the Place the server returns. On failure, that puts the card back
        // wherever the server still lists it.
        _roles = await DataCoreDTO.GetOrganizationUsers(httpClient, UserProvider.User.CurrentOrg);
        // Requests the re-render so the columns reflect the freshly fetched list.
        StateHasChanged();
    }
}
