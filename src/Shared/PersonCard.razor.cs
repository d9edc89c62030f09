/*
 * Shows a card with the signed-in user's avatar, name and role, always read from the injected user
 * provider at render time. On first initialization it stores itself in a static field, loads
 * client info over HTTP and sends the user to the login route if none comes back. Otherwise it
 * loads the organization list and the selected organization into MainLayout, then three role flags
 * into NavMenu, and refreshes both. Other code can re-render the card through the static field and
 * UpdateNavBar.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using Website.Shared.Models;
using Website.Client.Services;
using Website.Client.Pages;
using Website.Shared.Models.Database;

namespace Website.Client.Shared
{

    [Authorize]
    public class PersonCard : ComponentBase
    {
        [Parameter]
        public string Class { get; set; }

        [Parameter]
        public string Style { get; set; }

        [Inject]
        ClientUserProvider UserProvider { get; set; }

        [Inject]
        HttpClient httpClient { get; set; }

        [Inject]
        NavigationManager navMan { get; set; }
        private string Name { get; set; }
        public string Organization { get; set; }
        private string AvatarImageURL { get; set; }
    
        /// <summary>
        /// Holds the most recently initialized card, so it stays null until one has initialized and
        /// a later card replaces it.
        /// </summary>
        public static PersonCard NavBar;

        /// <summary>
        /// The render tree is built by hand, so each sequence number must stay fixed across renders
        /// for Blazor's diffing. The MudImage fragment restarts at 0 because it is a separate
        /// RenderFragment with its own builder.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCard>(0);
            builder.AddAttribute(1, "Elevation", 0);
            builder.AddAttribute(2, "Square", true);
            builder.AddAttribute(3, "Class", Class);
            builder.AddAttribute(4, "Style", Style);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardHeader>(6);
                card.AddAttribute(7, "CardHeaderAvatar", (RenderFragment)(avatar =>
                {
                    avatar.OpenComponent<MudAvatar>(8);
                    avatar.AddAttribute(9, "Color", Color.Dark);
                    avatar.AddAttribute(10, "Variant", Variant.Outlined);
                    avatar.AddAttribute(11, "ChildContent", (RenderFragment)(image => { image.OpenComponent<MudImage>(0); image.AddAttribute(1, "Src", UserProvider.User.AvatarImageURL); image.CloseComponent(); }));
                    avatar.CloseComponent();
                }));
                card.AddAttribute(12, "CardHeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudText>(13);
                    header.AddAttribute(14, "Typo", Typo.body2);
                    header.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, UserProvider.User.Name)));
                    header.CloseComponent();
                    // Puts whitespace markup between the name line and the role line.
                    header.AddMarkupContent(17, "\r\n            ");
                    header.OpenComponent<MudText>(18);
                    header.AddAttribute(19, "Typo", Typo.caption);
                    header.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddContent(21, UserProvider.User.Role)));
                    header.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            Console.WriteLine("RENDERING PEROSNCARD");
            PersonCard.NavBar = this;
            var info = await DataCoreDTO.GetClientInfo(httpClient);
            // A null result stops initialization here, so no organization or role data is loaded
            // before the redirect.
            if (info == null)
            {
                navMan.NavigateTo("/authentication/login");
                return;
            }
            Name = info.Name;
            Organization = "N/A";
            AvatarImageURL = info.AvatarImageURL;
            // The saved organization id is read before the list is fetched, and a missing provider
            // or user gives null.
            var activeOrg = UserProvider?.User?.CurrentOrg;
            MainLayout.Instance.organizations = await DataCoreDTO.GetOrganizations(httpClient, false);
            // A saved non-empty id is fetched on its own. Otherwise the first listed organization
            // is chosen and its id is written back. For example, CurrentOrg Guid.Empty with list
            // [A, B] selects A and sets CurrentOrg to A.id.
            if (activeOrg != null && activeOrg != Guid.Empty)
                MainLayout.Instance.selected = await DataCoreDTO.GetOrganization(httpClient, activeOrg.Value);
            else if (MainLayout.Instance?.organizations != null && MainLayout.Instance.organizations.Count > 0)
            {
                MainLayout.Instance.selected = MainLayout.Instance.organizations.FirstOrDefault();
                UserProvider.User.CurrentOrg = MainLayout.Instance.selected.id;
            }

            // Refreshes the layout with the list and selection before the slower role checks run.
            MainLayout.Instance.UpdateState();
            // The three checks run one after another, and the menu is refreshed only after all of
            // them finish.
            NavMenu.IsManager = await DataCoreDTO.IsManager(httpClient, UserProvider.User);
            NavMenu.IsReputable = await DataCoreDTO.IsReputable(httpClient, UserProvider.User);
            NavMenu.IsAdmin = await DataCoreDTO.IsAdmin(httpClient, UserProvider.User);

            NavMenu.Menu.UpdateState();
        }
        public void UpdateNavBar()
            => this.StateHasChanged();
    }
}
