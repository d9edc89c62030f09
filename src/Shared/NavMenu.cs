/*
 * Renders the drawer navigation: a person card for signed-in users, then a MudBlazor nav menu
 * whose links depend on sign-in state and on three static role flags. Nothing here re-renders the
 * menu when those flags change; the static Menu reference and its UpdateState method exist for
 * that. Every link goes through one helper, which uses prefix matching for every path except the
 * root.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using MudBlazor;
using Website.Client.Services;

namespace Website.Client.Shared
{
    /// <summary>The drawer menu of <see cref="MainLayout"/>: the portal user's card and the portal pages the user's roles allow.</summary>
    public class NavMenu : ComponentBase
    {
        [Inject]
        ClientUserProvider UserProvider { get; set; }

        /// <summary>
        /// These flags are static, so every NavMenu instance shares them. They default to false,
        /// which shows none of the staff links.
        /// </summary>
        public static bool IsManager;
        public static bool IsReputable;
        public static bool IsAdmin;
        public static NavMenu Menu;

        protected override void OnInitialized()
        {
            // Keeps the most recently initialized instance; a later NavMenu replaces the earlier
            // one here.
            Menu = this;
        }

        public void UpdateState()
        {
            // InvokeAsync runs StateHasChanged on the renderer's synchronization context, so this
            // can be called from code that is not already on it.
            InvokeAsync(StateHasChanged);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The card appears only for authenticated users and sits above the link list.
            if (UserProvider.IsAuthenticated)
            {
                builder.OpenComponent<PersonCard>(0);
                builder.AddAttribute(1, "Class", "mt-2");
                builder.CloseComponent();
            }

            builder.OpenComponent<MudNavMenu>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(menu =>
            {
                AddLink(menu, "Home", "/", MudBlazor.Icons.Material.Filled.Home);
                if (UserProvider.IsAuthenticated)
                {
                    AddLink(menu, "Account", "/personal/account", MudBlazor.Icons.Material.Filled.Person);
                    AddLink(menu, "Organizations", "/personal/organizations", MudBlazor.Icons.Material.Filled.Groups);
                    AddLink(menu, "Link Accounts", "/link", MudBlazor.Icons.Material.Filled.Link);
                    // Managers and admins see the staff pages. Stash Settings below is for admins
                    // only, while Muting is also open to reputable users.
                    if (IsManager || IsAdmin)
                    {
                        AddLink(menu, "Permissions", "/staff/permission", MudBlazor.Icons.Material.Filled.AdminPanelSettings);
                        AddLink(menu, "Servers", "/staff/servers", MudBlazor.Icons.Material.Filled.Dns);
                    }
                    if (IsAdmin)
                    {
                        AddLink(menu, "Stash Settings", "/management/stashsettings", MudBlazor.Icons.Material.Filled.Inventory);
                    }
                    if (IsReputable || IsManager || IsAdmin)
                    {
                        AddLink(menu, "Muting", "/tools/muting", MudBlazor.Icons.Material.Filled.VolumeOff);
                    }
                }
                else
                {
                    // Anonymous users get a sign-in link in place of the personal pages.
                    AddLink(menu, "Sign In", "/authentication/login", MudBlazor.Icons.Material.Filled.Login);
                }
                // These last three links are added whether or not the user is signed in.
                AddLink(menu, "Craft Calculator", "/CraftCalculator", MudBlazor.Icons.Material.Filled.Calculate);
                AddLink(menu, "Manifest Items", "/ManifestItems", MudBlazor.Icons.Material.Filled.List);
                AddLink(menu, "Manifest Entities", "/ManifestEntities", MudBlazor.Icons.Material.Filled.ViewList);
            }));
            builder.CloseComponent();
        }

        private static void AddLink(RenderTreeBuilder menu, string text, string href, string icon)
        {
            menu.OpenComponent<MudNavLink>(0);
            menu.AddAttribute(1, "Href", href);
            menu.AddAttribute(2, "Icon", icon);
            // The root uses exact matching because prefix matching on "/" would mark Home as
            // active on every page. Other links stay active on their subpages; for example,
            // /staff/servers/5 highlights Servers.
            menu.AddAttribute(3, "Match", href == "/" ? NavLinkMatch.All : NavLinkMatch.Prefix);
            menu.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(5, text)));
            menu.CloseComponent();
        }
    }
}
