/*
 * Shows a person icon link whose target and colour depend on whether the user is signed in.
 * Signed-in users get a blue icon labelled Account that links to the account page. Anonymous users
 * get a dark grey icon labelled Login that links to the login route. AuthorizeView chooses the
 * branch from the current authentication state and re-renders when that state changes. A separate
 * handler sends the browser to the logout route.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace Website.Client.Shared
{
    public class LoginDisplay : ComponentBase
    {
        [Inject]
        private SignOutSessionStateManager SignOutManager { get; set; }

        [Inject] 
        private NavigationManager Navigation { get; set; }
        
        /// <summary>
        /// Navigates to the logout route without awaiting anything. It takes mouse event args so
        /// that it fits a click handler.
        /// </summary>
        private async Task BeginSignOut(MouseEventArgs args)
        {
            Navigation.NavigateTo("authentication/logout");
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<AuthorizeView>(0);
            // Rendered for authenticated users. The icon is focusable and carries an accessible
            // label.
            __builder.AddAttribute(1, "Authorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((AuthenticationState context) => (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(2, "a");
                __builder2.AddAttribute(3, "class", "icon-link");
                __builder2.AddAttribute(4, "href", "account");
                __builder2.OpenComponent<Website.Client.Shared.Icon>(5);
                __builder2.AddAttribute(6, "Name", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Website.Client.Services.Icons>(Website.Client.Services.Icons.Person));
                __builder2.AddAttribute(7, "Focusable", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder2.AddAttribute(8, "Fill", "var(--blue)");
                __builder2.AddAttribute(9, "Label", "Account");
                __builder2.CloseComponent();
                __builder2.CloseElement();
            })));
            // Rendered for anonymous users. The markup matches the authorized branch except for
            // the link target, fill colour and label.
            __builder.AddAttribute(10, "NotAuthorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((AuthenticationState context) => (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(11, "a");
                __builder2.AddAttribute(12, "class", "icon-link");
                __builder2.AddAttribute(13, "href", "auth/login");
                __builder2.OpenComponent<Website.Client.Shared.Icon>(14);
                __builder2.AddAttribute(15, "Name", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Website.Client.Services.Icons>(Website.Client.Services.Icons.Person));
                __builder2.AddAttribute(16, "Focusable", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder2.AddAttribute(17, "Fill", "var(--dark-grey)");
                __builder2.AddAttribute(18, "Label", "Login");
                __builder2.CloseComponent();
                __builder2.CloseElement();
            })));
            __builder.CloseComponent();
        }
    }
}
